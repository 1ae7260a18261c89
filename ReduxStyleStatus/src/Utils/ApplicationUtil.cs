/*
 * Ends the app by killing its own process, so no code after Quit runs.
 */
using System.Diagnostics;
using UnityEngine;

namespace Utils{
    public class ApplicationUtil {
        public static void Quit(){
            Process process = Process.GetCurrentProcess();
            process.Kill();
        }
    }
}
