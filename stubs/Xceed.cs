// Stand-in for the Xceed.Zip / Xceed.FileSystem components, which cannot be had here. The members
// the control calls hand on to DotNetZip (Ionic.Zip). Licenser only holds the key it is given.
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;

namespace Xceed.FileSystem
{
    public static class Licenser { public static string LicenseKey { get; set; } }

    public class AbstractFile
    {
        public AbstractFile(string fullName) { FullName = fullName; }
        public string FullName { get; private set; }
        public FileAttributes Attributes { get { return File.GetAttributes(FullName); } set { File.SetAttributes(FullName, value); } }
    }

    public class DiskFile : AbstractFile { public DiskFile(string fullName) : base(fullName) { } }
    public class DiskFolder : AbstractFile { public DiskFolder(string fullName) : base(fullName) { } }

    public class ItemIsReadOnlyException : IOException { }
    public enum ItemExceptionAction { Abort, Ignore, Retry }

    public class ByteProgress { public long Processed { get; internal set; } }

    public class ByteProgressionEventArgs : EventArgs
    {
        public AbstractFile TargetItem { get; internal set; }
        public object UserData { get; internal set; }
        public ByteProgress CurrentFileBytes { get; internal set; }
    }

    public class ItemProgressionEventArgs : EventArgs
    {
        public AbstractFile TargetItem { get; internal set; }
        public object UserData { get; internal set; }
    }

    public class ItemExceptionEventArgs : EventArgs
    {
        public AbstractFile TargetItem { get; internal set; }
        public object UserData { get; internal set; }
        public Exception Exception { get; internal set; }
        public ItemExceptionAction Action { get; set; }
    }

    public delegate void ByteProgressionEventHandler(object sender, ByteProgressionEventArgs e);
    public delegate void ItemProgressionEventHandler(object sender, ItemProgressionEventArgs e);
    public delegate void ItemExceptionEventHandler(object sender, ItemExceptionEventArgs e);

    public class FileSystemEvents
    {
        public event ByteProgressionEventHandler ByteProgression;
        public event ItemProgressionEventHandler ItemProgression;
        public event ItemExceptionEventHandler ItemException;

        // Copies with the events raised as the Xceed component raises them; an exception is
        // offered to ItemException, which may ask for one retry.
        internal void Copy(AbstractFile target, object userData, Action copy)
        {
            if (ItemProgression != null)
                ItemProgression(this, new ItemProgressionEventArgs { TargetItem = target, UserData = userData });
            try
            {
                copy();
            }
            catch (Exception ex)
            {
                ItemExceptionEventArgs args = new ItemExceptionEventArgs { TargetItem = target, UserData = userData, Exception = ex };
                if (ItemException != null)
                    ItemException(this, args);
                if (args.Action != ItemExceptionAction.Retry)
                    throw;
                copy();
            }
            if (ByteProgression != null)
                ByteProgression(this, new ByteProgressionEventArgs { TargetItem = target, UserData = userData, CurrentFileBytes = new ByteProgress { Processed = new FileInfo(target.FullName).Length } });
        }
    }
}

namespace Xceed.Zip
{
    using Xceed.FileSystem;

    public static class Licenser { public static string LicenseKey { get; set; } }

    public class ZipArchive
    {
        private readonly string path;
        public ZipArchive(AbstractFile file) { path = file.FullName; }

        public string DefaultDecryptionPassword { get; set; }
        public string Comment { get { using (ZipFile zip = ZipFile.Read(path)) return zip.Comment; } }

        public AbstractFile[] GetFiles(bool recursive)
        {
            using (ZipFile zip = ZipFile.Read(path))
                return zip.Entries.Where(e => !e.IsDirectory && (recursive || !e.FileName.TrimEnd('/').Contains("/")))
                    .Select(e => (AbstractFile)new ZippedFile(path, e.FileName, e.Comment, DefaultDecryptionPassword)).ToArray();
        }

        public void CopyFilesTo(AbstractFile folder, bool recursive, bool replace, object filter)
        {
            using (ZipFile zip = ZipFile.Read(path))
            {
                zip.Password = DefaultDecryptionPassword;
                zip.ExtractAll(folder.FullName, replace ? ExtractExistingFileAction.OverwriteSilently : ExtractExistingFileAction.Throw);
            }
        }
    }

    public class ZippedFile : AbstractFile
    {
        private readonly string archive, password;

        internal ZippedFile(string archive, string name, string comment, string password) : base(name)
        {
            this.archive = archive;
            this.password = password;
            Comment = comment;
        }

        public string Comment { get; private set; }

        public void CopyTo(FileSystemEvents events, object userData, AbstractFile dest, bool replace)
        {
            events.Copy(dest, userData, () =>
            {
                using (ZipFile zip = ZipFile.Read(archive))
                using (FileStream output = new FileStream(dest.FullName, replace ? FileMode.Create : FileMode.CreateNew))
                    zip[FullName].ExtractWithPassword(output, password);
            });
        }
    }
}
