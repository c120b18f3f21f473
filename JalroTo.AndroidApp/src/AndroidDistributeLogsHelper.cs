/*
 * Runs logcat once to dump the device log for selected tags and returns its output as one string.
 */
using System.Text;
using Android.Content;
using Android.App;
using Java.IO;
using Java.Lang;

namespace JalroTo.AndroidApp
{
    public static class AndroidDistributeLogsHelper
    {
        public static string ReadLogs()
        {
            // -d makes logcat dump the buffer and exit, so ReadLine reaches end of stream; *:S
            // silences every tag not listed.
            Process process = Runtime.GetRuntime().Exec("logcat -d -v time com.jalneMex:* AudioPlayer:W SoundPool:* AudioTrack:* MonoGame:* AudioFlinger:W *:S");
            BufferedReader bufferedReader = new BufferedReader(new InputStreamReader(process.InputStream));

            var log = new System.Text.StringBuilder();
            string line;
            while ((line = bufferedReader.ReadLine()) != null)
            {
                log.AppendLine(line);
            }
            bufferedReader.Close();
            process.Destroy();

            return log.ToString();
        }
    }

}
