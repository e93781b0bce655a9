// Stand-in for BRAVOVIOInstallationPaths of MqUtilsNET, the maker's utility library, which is not
// to be had here.
using System;
using System.IO;

namespace MqUtilsNET
{
    public static class BRAVOVIOInstallationPaths
    {
        /// <summary>A Tools folder under the application's base folder, created when missing.</summary>
        public static string ToolsFolder()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Tools");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
