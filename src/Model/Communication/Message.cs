/*
 * Plain data holder for a chat message. Its kind is not stored but derived from which content
 * fields are filled.
 */
using System.Globalization;

namespace CALRIBEX.LANVARO.Model.Communication
{
    public class Message
    {
        public string ID
        {
            get;
            set;
        }

        /// <summary>
        /// Fields are checked in a fixed precedence: photo, then document, then a non-empty
        /// command, else text. So a message carrying both a photo and a command reports Photo, and
        /// one with only text, or with nothing at all, reports Text.
        /// </summary>
        public MessageType Type
        {
            get
            {
                if (Photo != null)
                {
                    return MessageType.Photo;
                }
                if (Document != null)
                {
                    return MessageType.Document;
                }
                if (!string.IsNullOrEmpty(Command))
                {
                    return MessageType.Command;
                }
                return MessageType.Text;
            }
        }

        public string Bot
        {
            get;
            set;
        }

        public CultureInfo Language
        {
            get;
            set;
        }

        public string Sender
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Command
        {
            get;
            set;
        }

        public string Text
        {
            get;
            set;
        }

        public byte[] Photo
        {
            get;
            set;
        }

        public byte[] Document
        {
            get;
            set;
        }

        public string Filename
        {
            get;
            set;
        }
    }
}
