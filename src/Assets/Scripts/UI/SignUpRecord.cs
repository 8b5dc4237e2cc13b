/*
 * Holds one sign-up and writes it as a comma-separated row matching the two columns of
 * WriteHeader. Neither method writes a line break, so callers must separate rows themselves.
 */
using System.IO;

namespace Lorbetor
{
    public class SignUpRecord {
         
        /// <summary>
        /// Email address of the player.
        /// </summary>
        public string email {
            get;
            set;
        }

        /// <summary>
        /// Whether the player has joined the mailing list.
        /// </summary>
        public bool subscribe {
            get;
            set;
        }

        public void WriteTo(TextWriter inWriter) {
            inWriter.Write(email);
            inWriter.Write(',');
            // TextWriter writes a bool as True or False.
            inWriter.Write(subscribe);
        }

        public static void WriteHeader(TextWriter inWriter) {
            inWriter.Write("email,subscribe");
        }
    }
}
