/*
 * Plain data holders passed with page, file, text, email and message actions. None derive from
 * System.EventArgs, and each sets its properties straight from its constructor arguments.
 */
using System;

namespace GarroVik
{
    public class PageLoadedEventArgs
    {
        public bool IsInit { get; set; } = false;
        public string Module { get; set; } = string.Empty;
        public PageLoadedEventArgs(bool isInit,string module)
        {
            this.IsInit = isInit;
            this.Module = module;
        }
    }

    public class FileActionEventArgs
    {
        public WebFileAction Action { get; set; }
        public string Prompt { get; set; }
        public string Identifer { get; set; }

        public FileActionEventArgs(string id, WebFileAction action, string prompt)
        {
            this.Identifer = id;
            this.Action = action;
            this.Prompt = prompt;
        }
    }

    public class SendEmailEventArgs
    {
        public string Email { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Stores the address, subject and body as given, without any checking.
        /// </summary>
        public SendEmailEventArgs(string email, string subject, string content)
        {
            this.Email = email;
            this.Subject = subject;
            this.Content = content;
        }
    }
    public class TextActionEventArgs
    {
        public WebTextAction Action { get; set; }
        public string Prompt { get; set; }
        public string Identifer { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Unlike the file-action constructor, content comes before prompt here, so swapped string
        /// arguments compile silently.
        /// </summary>
        public TextActionEventArgs(string id, WebTextAction action, string content, string prompt)
        {
            this.Identifer = id;
            this.Action = action;
            this.Content = content;
            this.Prompt = prompt;
        }
    }

    public class AskMessageActionEventArgs
    {
        public WebAskMessageAction Action { get; set; }
        public int Count { get; set; }
        public string Prompt { get; set; }
        public long IntervalSpan { get; set; }
        /// <summary>
        /// The interval comes second and the count third, both before the prompt.
        /// </summary>
        public AskMessageActionEventArgs(WebAskMessageAction action, long intspan, int count, string prompt)
        {
            this.Action = action;
            this.IntervalSpan = intspan;
            this.Count = count;
            this.Prompt = prompt;
        }
    }

    /// <summary>
    /// Carries exactly the same data as its base; only the type differs.
    /// </summary>
    public class AskFileUploadActionEventArgs : AskMessageActionEventArgs
    {
        public AskFileUploadActionEventArgs(WebAskMessageAction action, long intspan, int count, string prompt) : base(action, intspan, count, prompt)
        {
        }
    }
     
}
