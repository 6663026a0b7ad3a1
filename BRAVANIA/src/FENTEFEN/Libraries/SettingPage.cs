/*
 * Exposes application settings to the settings view. The constructor creates a fresh ASModel.
 * Getters turn the queue start and stop clock flags into a checkbox class and a CSS display value,
 * and turn the stored hours and minutes into "HH:mm" text. The start and stop getters work the
 * same way, each on its own fields.
 */
namespace BRAVANIA.FENTEFEN.Libraries
{
    public class SettingPage
    {
        public ASModel ApplicationSetting;
        public string Description { get; set; } = "Clear useless cache files";
        public bool LoadingDisplay;
        public SettingPage()
        {
            this.ApplicationSetting = new();
        }
        public string SetStartTimeCheckBoxClass
        {
            get
            {
                // "checked" marks the checkbox as on in the markup; otherwise no class is applied.
                if (ApplicationSetting.QueueStartClock)
                {
                    return "checked";
                }
                else
                {
                    return "";
                }
            }
        }
        public string StartTimeClockVisibility
        {
            get
            {
                // The start time picker is shown only while its clock flag is on.
                if (ApplicationSetting.QueueStartClock)
                {
                    return "display:block;";
                }
                else
                {
                    return "display:none;";
                }
            }
        }
        public string StartTimeFormat
        {
            get
            {
                // Single-digit values get a leading zero, so hour 7 and minute 5 give "07:05",
                // while hour 14 and minute 30 give "14:30". Longer values pass through unchanged.
                string h = ApplicationSetting.StartHour.ToString();
                h = h.Length == 1 ? "0" + h : h;
                string m = ApplicationSetting.StartMinute.ToString();
                m = m.Length==1? "0"+m : m;
                return h + ":" + m;
            }
        }
        public string SetStopTimeCheckBoxClass
        {
            get
            {
                if (ApplicationSetting.QueueStopClock)
                {
                    return "checked";
                }
                else
                {
                    return "";
                }
            }
        }
        public string StopTimeClockVisibility
        {
            get
            {
                if (ApplicationSetting.QueueStopClock)
                {
                    return "display:block;";
                }
                else
                {
                    return "display:none;";
                }
            }
        }
        public string StopTimeFormat
        {
            get
            {
                // Applies the same zero padding as StartTimeFormat to the stop hour and minute.
                string h = ApplicationSetting.StopHour.ToString();
                h = h.Length == 1 ? "0" + h : h;
                string m = ApplicationSetting.StopMinute.ToString();
                m = m.Length == 1 ? "0" + m : m;
                return h + ":" + m;
            }
        }
    }
}
