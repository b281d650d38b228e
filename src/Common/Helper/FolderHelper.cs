using System;

namespace Common.Helper
{
    /// <summary>
    /// The folder where the server writes its exchange files: the setting "Folders:Current",
    /// or the application folder when it is not set.
    /// </summary>
    public class FolderHelper
    {
        private FolderHelper(string path)
        {
            Path = path;
        }

        public static FolderHelper Current
        {
            get
            {
                string path = ConfigHelper.GetValue("Folders", "Current");
                return new FolderHelper(string.IsNullOrWhiteSpace(path) ? AppContext.BaseDirectory.TrimEnd('\\', '/') : path);
            }
        }

        public string Path { get; private set; }
    }
}
