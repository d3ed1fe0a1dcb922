/*
 * Runs an update round trip on a configured entity record and reports any failure with the whole
 * chain of exception messages. The constructor takes the shared configuration token, and the test
 * passes it to the entity.
 */
using System;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Objects;
using OBRIVIA.Utilities.General;
using Xunit;

namespace OBRIVIA.Testing
{
    [CollectionAttribute("TestConfToken Collection")]
    public class flxEntity
    {
        public readonly ConfToken _conftoken;
        public bool FormatedExceptions = false;
        public flxEntity()
        {
            _conftoken = Web.GlobalVars.ConfToken;
        }

        /// <summary>
        /// Joins the messages of the exception chain, outermost first, with a dashed separator
        /// between them; text prefixes only the outermost message.
        /// </summary>
        string ReadInnerExceptions(Exception ex, string text = "")
        {
            string ret = ex.Message;
            if (!Util.IsBlank(text))
                ret = text + " " + ret;
            // FormatedExceptions picks HTML line breaks instead of the platform newline.
            if (ex.InnerException != null)
                ret = ret + (FormatedExceptions ? "<br/>" : System.Environment.NewLine) + "---------" + (FormatedExceptions ? "<br/>" : System.Environment.NewLine)
                    + ReadInnerExceptions(ex.InnerException);

            return ret;
        }

        public string AsertFormatException(System.Exception ex, string text = "")
        {
            return ReadInnerExceptions(ex, text);
        }

        [Fact]
        public void TestBasicUpdate()
        {
            string odescn = "";
            EntityObject eo = new EntityObject("sysobject", "ObjectName ='sysobject'", _conftoken);
            try
            {
                odescn = eo["Descrip"].ToString();

                // update
                eo["Descrip"] = "xxx";
                if (!eo.Update())
                    throw eo.LastException;
                // Writes the saved description back so the record ends as it started; the result
                // of this second Update is not checked.
                eo["Descrip"] = odescn;
                eo.Update();

            }
            catch (Exception ex)
            {
                Assert.Fail(AsertFormatException(ex, "Error Updating " + eo.Description));
            }

        }

    }
}
