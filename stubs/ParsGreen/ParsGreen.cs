// Stand-in for the ParsGreen SMS SDK (PARSGREEN.API_SendSMS, PARSGREEN.API_ContactService),
// which no package registry serves. Only the members that BuyApp calls. Instead of a gateway,
// each message is appended with its recipient to an outbox file: the path comes from the
// environment variable SMS_OUTBOX (default: sabad-sms-outbox.txt in the temp folder).
using System;
using System.IO;

namespace PARSGREEN.API_SendSMS
{
    public class SendSMS
    {
        private static readonly object OutboxLock = new object();

        public static string OutboxPath
        {
            get { return Environment.GetEnvironmentVariable("SMS_OUTBOX") ?? Path.Combine(Path.GetTempPath(), "sabad-sms-outbox.txt"); }
        }

        /// <summary>
        /// Sends one text to every number in to: one line a recipient in the outbox
        /// (time, sender, recipient, text). successCount gets the number sent, failed the numbers that failed.
        /// </summary>
        public void SendGroupSMS(string signature, string from, string[] to, string text, bool isFlash, string udh, ref int successCount, ref string[] failed)
        {
            lock (OutboxLock)
            {
                foreach (string mobile in to)
                    File.AppendAllText(OutboxPath, DateTime.Now.ToString("s") + "\t" + from + "\t" + mobile + "\t" + text.Replace("\n", " ") + "\n");
            }
            successCount = to.Length;
            failed = new string[0];
        }
    }
}

namespace PARSGREEN.API_ContactService
{
    public class ContactService
    {
    }
}
