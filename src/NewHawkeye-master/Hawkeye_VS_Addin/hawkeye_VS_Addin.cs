using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;
using System.Diagnostics;
using Microsoft.VisualStudio.Shell.Interop;
using Community.VisualStudio.Toolkit;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace Microsoft.Hawkeye_VS_Addin
{
    public class ProcessHelper
    {
        public static Process StartProcessWithParameters(string exePath, string parameters, bool startInstant)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath);
            startInfo.Arguments = parameters;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            Process process = new Process();
            process.StartInfo = startInfo;
            if (startInstant)
            {
                process.Start();
            }
            return process;
        }
    }
}
