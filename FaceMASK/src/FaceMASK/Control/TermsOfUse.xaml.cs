using System.Windows.Controls;
using FaceParty.Localization;

namespace FaceMask.Control
{
    /// <summary>
    /// The terms of use; Terms shows them until the user taps AcceptButton
    /// </summary>
    public partial class TermsOfUse : UserControl
    {
        public TermsOfUse()
        {
            InitializeComponent();
            this.TitleText.Text = Strings.title_terms_of_use;
            this.FirstMessageText.Text = Strings.message_terms_of_use_1;
            this.SecondMessageText.Text = Strings.message_terms_of_use_2;
            this.AcceptButton.Content = Strings.title_accept;
        }
    }
}
