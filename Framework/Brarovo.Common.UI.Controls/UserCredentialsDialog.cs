/*
 * Modal Windows Forms dialog that asks for a user name, domain and password under an optional
 * message, laid out in code as a two-column table. The caller sets Message and shows the dialog.
 * After OK, it reads User, Domain and Password, which come straight from the text boxes. The OK
 * and Cancel buttons close the dialog through their DialogResult values.
 */
using System.Security;
using System.Windows.Forms;

namespace Brarovo.Common.UI.Controls
{
    /// <summary>
    /// Диалог ввода учётных данных: сообщение, пользователь, домен и пароль.
    /// </summary>
    public class UserCredentialsDialog : Form
    {
        /// <summary>
        /// The width is capped at 400 pixels with no height limit, so a long message wraps instead
        /// of widening the dialog.
        /// </summary>
        private readonly Label messageLabel = new Label { AutoSize = true, MaximumSize = new System.Drawing.Size(400, 0) };
        private readonly TextBox userBox = new TextBox { Width = 250 };
        private readonly TextBox domainBox = new TextBox { Width = 250 };
        private readonly TextBox passwordBox = new TextBox { Width = 250, UseSystemPasswordChar = true };

        public UserCredentialsDialog()
        {
            Text = "User credentials";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            // In right-to-left flow the first control added sits rightmost, so Cancel ends up on
            // the right and OK to its left.
            buttons.Controls.AddRange(new Control[] { cancelButton, okButton });

            var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Padding = new Padding(8) };
            layout.Controls.Add(messageLabel, 0, 0);
            layout.SetColumnSpan(messageLabel, 2);
            AddField(layout, 1, "User:", userBox);
            AddField(layout, 2, "Domain:", domainBox);
            AddField(layout, 3, "Password:", passwordBox);
            layout.Controls.Add(buttons, 0, 4);
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);

            // Enter triggers OK and Esc triggers Cancel. Because both buttons have a DialogResult,
            // either one closes the modal dialog.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public CredUiFlags Flags { get; set; }

        public bool UseOnScreenKeyboard { get; set; }

        public string Message
        {
            get { return messageLabel.Text; }
            set { messageLabel.Text = value; }
        }

        public string User
        {
            get { return userBox.Text; }
        }

        public string Domain
        {
            get { return domainBox.Text; }
        }

        public SecureString Password
        {
            get
            {
                // Each read builds a new read-only SecureString by copying the box text character
                // by character. The caller owns the returned object, and the plain text stays in
                // the TextBox.
                var password = new SecureString();
                foreach (var c in passwordBox.Text)
                    password.AppendChar(c);
                password.MakeReadOnly();
                return password;
            }
        }

        private static void AddField(TableLayoutPanel layout, int row, string caption, TextBox box)
        {
            layout.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            layout.Controls.Add(box, 1, row);
        }
    }
}
