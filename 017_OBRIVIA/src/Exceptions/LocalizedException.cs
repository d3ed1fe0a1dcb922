/*
 * Wraps exceptions so that their message and title are translated into the current language
 * through Translator in the Exceptions area, and writes a log entry each time one is constructed.
 * ThrowLocalizedException is the entry point for rethrowing. It passes an existing
 * LocalizedException through untouched and wraps anything else, so a chain of catch blocks that
 * each call it logs the error once rather than at every level.
 */
using OBRIVIA.Utilities.General;
using OBRIVIA.Localization;
using System;

namespace OBRIVIA.Exceptions
{
    [Serializable()]
    public class LocalizedException : Exception
    {
        public String Title;
        /// <summary>
        /// Severity values are explicit, from 0 to 11. Within this class they are only stored;
        /// logging does not read them.
        /// </summary>
        public enum SeverityTypes
        {
            Warning = 0,
            Security = 1,
            Error = 2,
            Critical = 3,
            Important = 4,
            Alert = 5,
            Fatal = 6,
            Exception = 7,
            High = 8,
            Medium = 9,
            Requirement = 10,
            Unauthorized = 11
        };
        public SeverityTypes Severity = SeverityTypes.Error;

        #region ThrowLocalizedException
        //Only logs if "Exception" isnt of type LocalizedException
        public static void ThrowLocalizedException(Exception Exception, SeverityTypes Severity = SeverityTypes.Error, String Title = null)
        {
            // The test compares the runtime type name. Only an instance of exactly this class is
            // rethrown as is; any other exception, including one of a derived class, is wrapped in
            // a new LocalizedException.
            if (Exception.GetType().Name == "LocalizedException")
            {
                throw Exception;
            }
            else
            {
                throw new LocalizedException(Exception, Severity, Title);
            }
        }    
        #endregion

        public LocalizedException(Exception InnerException, SeverityTypes Severity = SeverityTypes.Error, String Title = null)
            : base(new Translator().Translate(InnerException.Message, eTranslation_Areas.Exceptions), InnerException)
        {            
            // Translate turns a null Title into an empty string, so Title is "" rather than null
            // when it is omitted. The params constructors below never set Title, so it stays null
            // there and Severity keeps its Error default.
            this.Title = new Translator().Translate(Title, eTranslation_Areas.Exceptions);
            this.Severity = Severity;
            LogException();
        }
        public LocalizedException(Exception InnerException, String Message, SeverityTypes Severity = SeverityTypes.Error, String Title = null)
            : base(new Translator().Translate(Message, eTranslation_Areas.Exceptions), InnerException)
        {
            this.Title = new Translator().Translate(Title, eTranslation_Areas.Exceptions);
            this.Severity = Severity;
            LogException();
        }

        /// <summary>
        /// The message is translated first, then its {0}, {1} … take the arguments.
        /// </summary>
        public LocalizedException(Exception InnerException, String Message, params object[] Args)
            : base(String.Format(new Translator().Translate(Message, eTranslation_Areas.Exceptions), Args), InnerException)
        {
            LogException();
        }

        public LocalizedException(String Message, params object[] Args)
            : base(String.Format(new Translator().Translate(Message, eTranslation_Areas.Exceptions), Args))
        {
            LogException();
        }

        public LocalizedException(String Message, SeverityTypes Severity = SeverityTypes.Error, String Title = null)
            : base(new Translator().Translate(Message, eTranslation_Areas.Exceptions))
        {
            this.Title = new Translator().Translate(Title, eTranslation_Areas.Exceptions);
            this.Severity = Severity;
            LogException();
        }



        /// <summary>
        /// Logging must never throw from inside a constructor, so all errors are swallowed; the
        /// project name falls back to "Obrivia" when the setting cannot be read.
        /// </summary>
        void LogException()
        {
            try
            {
                string projectname = "Obrivia";

                try
                {
                    projectname = Config.AppSettings["ProjectName"].Value;
                }
                catch (Exception) { }

                // ToString runs before the exception is ever thrown. The entry therefore holds the
                // type, the translated message and the inner exception's text, but no stack trace
                // for this exception.
                Utilities.General.Util.LogError(this.ToString(), projectname);
            }
            catch (Exception)
            { }
         

          
        }
    }
}
