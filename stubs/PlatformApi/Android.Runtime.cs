// Stand-in for Android.Runtime, the .NET for Android runtime types BRAVANIA names.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    /// <summary>
    /// Marks a parameter whose int values the binding turned into an enum; it changes nothing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Brings resource ids from referenced Android libraries into the app's Resource class;
        /// BRAVANIA references none, so its ids are already final.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
