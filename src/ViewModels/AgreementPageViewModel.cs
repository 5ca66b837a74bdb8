namespace FirstFloor.ModernUI.App.ViewModels
{
    /// <summary>
    /// The agreement shown by AgreementPage. Every instance shares one state, so the page's
    /// DataContext and the instance that MainWindow's GetAgreement fills and polls are the same.
    /// </summary>
    public class AgreementPageViewModel
    {
        public enum AgreementPageResult
        {
            Accept,
            Decline,
            Cancel
        }

        private static string labelText;
        private static string acceptText;
        private static string declineText;
        private static string agreementText;
        private static AgreementPageResult agreementResult;
        private static string agreementResponse;

        public string LabelText { get { return labelText; } set { labelText = value; } }

        public string AcceptText { get { return acceptText; } set { acceptText = value; } }

        public string DeclineText { get { return declineText; } set { declineText = value; } }

        public string AgreementText { get { return agreementText; } set { agreementText = value; } }

        /// <summary>
        /// Setting a result also answers the agreement, which ends MainWindow's poll.
        /// </summary>
        public AgreementPageResult AgreementResult
        {
            get { return agreementResult; }
            set
            {
                agreementResult = value;
                agreementResponse = value.ToString();
            }
        }

        /// <summary>
        /// Null while the agreement waits for an answer.
        /// </summary>
        public string AgreementResponse { get { return agreementResponse; } set { agreementResponse = value; } }
    }
}
