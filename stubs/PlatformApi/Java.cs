// Stand-in for the Java types under Android's .NET binding: java.lang.Object, the base of the
// Android objects, and java.io.File, as far as BRAVANIA uses them.
using Android.Runtime;

namespace Java.Lang
{
    public class Object
    {
        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}
