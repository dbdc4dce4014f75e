// Stands in for Java.IO.File: a path on the phone's file system.
namespace Java.IO
{
    public partial class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
    }
}
