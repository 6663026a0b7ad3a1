#pragma warning disable 1591

namespace BRAVANIA
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.99.25")]
	public partial class Resource
	{
		public partial class Attribute
		{
			
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute()
			{
			}
		}
		
		public partial class Boolean
		{
			
			// aapt resource value: 0x7f040000
			public const int abc_action_bar_embed_tabs = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int abc_config_actionMenuItemAllCaps = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int mtrl_btn_textappearance_all_caps = 2130968578;
			
			static Boolean()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Boolean()
			{
			}
		}
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f070000
			public const int ic_notification = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int ic_pause = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int ic_queue_notify = 2131165186;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7f090000
			public const int FentefenProcessBarNotification = 2131296256;
			
			// aapt resource value: 0x7f090001
			public const int Fentefen_Cancel = 2131296257;
			
			// aapt resource value: 0x7f090002
			public const int Fentefen_Process_Present = 2131296258;
			
			// aapt resource value: 0x7f090003
			public const int Fentefen_Process_Size = 2131296259;
			
			// aapt resource value: 0x7f090004
			public const int Fentefen_Process_Speed = 2131296260;
			
			// aapt resource value: 0x7f090005
			public const int Fentefen_Process_TimeLeft = 2131296261;
			
			// aapt resource value: 0x7f090006
			public const int Fentefen_Setting = 2131296262;
			
			// aapt resource value: 0x7f090007
			public const int Fentefen_Start = 2131296263;
			
			// aapt resource value: 0x7f090008
			public const int Fentefen_Title = 2131296264;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f0c0000
			public const int notificationS = 2131492864;
			
			// aapt resource value: 0x7f0c0001
			public const int notification_queue = 2131492865;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public partial class Mipmap
		{
			
			// aapt resource value: 0x7f0d0000
			public const int downloadericonerror = 2131558400;
			
			// aapt resource value: 0x7f0d0001
			public const int downloadericonfinished = 2131558401;
			
			// aapt resource value: 0x7f0d0002
			public const int downloadericonnotification = 2131558402;
			
			static Mipmap()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap()
			{
			}
		}
	}
}
#pragma warning restore 1591
