/*
 * On a worker thread, zips the recent logs of the app named by the program id, sends them with the
 * user's feedback and email, and then deletes the zip. Success raises OnDone, and any failure is
 * logged and raised as OnError, both on the worker thread.
 */
using Calredex.Common.Helpers;
using Calredex.Common.Services;
using Microsoft.Extensions.Logging;

namespace Calredex.Common.Threads
{
    public class FeedbackSendThread
    {
        public event OnDoneDelegate OnDone;
        public event OnErrorDelegate OnError;

        public delegate void OnDoneDelegate(object sender);

        public delegate void OnErrorDelegate(object sender, string args);

        private string _message = string.Empty;
        private string _email = string.Empty;
        private Thread _thread;

        private string _programId = string.Empty;
        private readonly ILogger<FeedbackSendThread> _logger;

        public FeedbackSendThread(ILogger<FeedbackSendThread> logger)
        {
            _logger = logger;
        }

        public void Start(string feedback, string email, string programId)
        {
            _email = email;
            _message = feedback;
            _programId = programId;

            _thread = new Thread(DoSendFeedback);
            _thread.Start();
        }

        private void DoSendFeedback()
        {
            try
            {
                // The program id doubles as the app-data folder name, so it must match the name
                // used when the logs were written.
                string tempZipFilePath = LogHelper.CompressLogFolders(_programId, true);

                try
                {
                    var feedbackService = new FeedbackService();
                    feedbackService.SendFeedBack(_email, _message, tempZipFilePath, _programId);

                    OnDone?.Invoke(this);
                }
                finally
                {
                    // The finally block removes the temporary zip whether or not the send
                    // succeeded.
                    if (File.Exists(tempZipFilePath))
                    {
                        File.Delete(tempZipFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions surfaced through .Result arrive wrapped in an AggregateException, so
                // ex.Message is that wrapper's text.
                _logger.LogError(ex, nameof(DoSendFeedback));
                OnError?.Invoke(this, ex.Message);
            }
        }
    }
}
