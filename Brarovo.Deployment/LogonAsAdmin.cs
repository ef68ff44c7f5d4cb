using System;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;
using Brarovo.Common.UI.Controls;
using Brarovo.Deployment.Properties;
using Brarovo.Framework.Windows.WinApi;

namespace Brarovo.Deployment {
	/// <summary>
	/// Mechanism provides dialog for logon with administrator rights (UAC-like behavior).
	/// </summary>
	public class LogonAsAdmin {
		#region Properties

		/// <summary>
		/// Parent window, will be used as parent for displaying dialog.
		/// </summary>
		public IWin32Window Parent { get; set; }

		/// <summary>
		/// Specifies, that logoin dialog will be displayed with On-screen keyboard.
		/// </summary>
		public bool UseOnScreenKeyboard { get; set; }

		/// <summary>
		/// True, if user will specify alternative administrative credentials.
		/// </summary>
		/// <remarks>
		/// User could specify logon information if current process is run under administrators group.
		/// In this case, will be returned <c>false</c>.
		/// </remarks>
		public bool LogonAsAnotherUser { get; private set; }

		/// <summary>
		/// Account domain, where sign-in process is running.
		/// </summary>
		public string Domain { get; private set; }

		/// <summary>
		/// Logon user or account name.
		/// </summary>
		public string User { get; private set; }

		/// <summary>
		/// Logon password.
		/// </summary>
		public SecureString Password { get; private set; }

		#endregion

		/// <summary>
		/// Initializes instance of <see cref="LogonAsAdmin"/> type.
		/// </summary>
		public LogonAsAdmin() : this(null, false) { }

		/// <summary>
		/// Initializes instance of <see cref="LogonAsAdmin"/> type with specified parent window.
		/// </summary>
		/// <param name="parentWindow">Parent window, will be used as parent for displaying dialog.</param>
		public LogonAsAdmin(IWin32Window parentWindow) : this(parentWindow, false) { }

		/// <summary>
		/// Initializes instance of <see cref="LogonAsAdmin"/> type with specified on-screen keyboard usage.
		/// </summary>
		/// <param name="useOnScreenKeyboard">Specifies, that logoin dialog will be displayed with On-screen keyboard.</param>
		public LogonAsAdmin(bool useOnScreenKeyboard) : this(null, useOnScreenKeyboard) { }

		/// <summary>
		/// Initializes instance of <see cref="LogonAsAdmin"/> type with specified parent and on-screen keyboad usage flag.
		/// </summary>
		/// <param name="parentWindow">Parent window, will be used as parent for displaying dialog.</param>
		/// <param name="useOnScreenKeyboard">Specifies, that logoin dialog will be displayed with On-screen keyboard.</param>
		public LogonAsAdmin(IWin32Window parentWindow, bool useOnScreenKeyboard) {
			Parent = parentWindow;
			UseOnScreenKeyboard = useOnScreenKeyboard;
			LogonAsAnotherUser = false;
		}

		/// <summary>
		/// Shows dialog for understanding that process (deployment process) will be run with administrator rights.
		/// If current process is run under administrator group, then warning dialog will not be shown.
		/// </summary>
		/// <param name="productName">The product name. Used for dispaying information to end user.</param>
		/// <returns><c>true</c>, if the process should be started, <c>false</c> - otherwise.</returns>
		/// <remarks>
		/// Returns true, if user is understand that process will be started with administrative rights.
		/// </remarks>
		public bool Logon(string productName) {
			// When the current process already runs as administrator no dialog is shown, User,
			// Domain and Password stay unset and LogonAsAnotherUser stays false.
			if (AuthenticationHelper.IsCurrentUserInAdminRole(true)) {
				return true;
			}

			// The same dialog is shown again after rejected credentials or a declined cancel, so
			// the loop ends only on accepted administrator credentials or a confirmed cancel; the
			// dialog is disposed on either exit.
			using (var dialog = CreateCredentialsDialog(UseOnScreenKeyboard, productName)) {
				while (true) {
					switch (dialog.ShowDialog(Parent)) {
						case DialogResult.OK:
							if (IsValidAdminCredentials(dialog)) {
								User = dialog.User;
								Domain = dialog.Domain;
								// A copy is kept so the stored password does not depend on the
								// dialog, which is disposed when the using block exits.
								Password = dialog.Password.Copy();

								LogonAsAnotherUser = true;
								return true;
							}
							break;
						case DialogResult.Cancel:
							if (CancelAuthentication(productName)) {
								return false;
							}
							break;
						default:
							// Only OK and Cancel are expected; any other result leaves the loop
							// with an exception instead of showing the dialog again.
							throw new NotSupportedException("Unsupported dialog result.");
					}
				}
			}
		}

		private static UserCredentialsDialog CreateCredentialsDialog(bool useOnScreenKeyboard, string productName) {
			// The product name fills the first placeholder of the resource message shown in the
			// credentials dialog.
			return new UserCredentialsDialog {
				Flags = CredUiFlags.ValidateUsername | CredUiFlags.AlwaysShowUi | CredUiFlags.No_Persist | CredUiFlags.GenericCredentials,
				UseOnScreenKeyboard = useOnScreenKeyboard,
				Message = string.Format(Resources.LogonAsAdminSpecifyTheUserWithAdministratorRights, productName)
			};
		}


		private bool IsValidAdminCredentials(UserCredentialsDialog dialog) {
			WindowsIdentity identity = AuthenticationHelper.LogonUser(dialog.User, dialog.Domain, dialog.Password);
			// The token is closed in finally whether the checks pass, fail or throw. With &&, the
			// admin check and its warning run only after the credentials are valid, so each
			// attempt shows at most one error box.
			try {
				return IsValidCredentials(identity) && IsAdminCredentials(identity);
			} finally {
				AuthenticationHelper.CloseToken(identity);
			}
		}

		/// <summary>
		/// Returning false sends Logon back to the credentials dialog after the error box.
		/// </summary>
		private bool IsValidCredentials(WindowsIdentity identity) {
			if (AuthenticationHelper.IsUserCredentialsValid(identity)) {
				return true;
			} else {
				MessageBox.Show(Parent, Resources.LogonAsAdminInvalidCredentials, Resources.LogonAsAdminWarningCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		private bool IsAdminCredentials(WindowsIdentity identity) {
			if (AuthenticationHelper.IsUserInAdminRole(identity, true)) {
				return true;
			} else {
				MessageBox.Show(Parent, Resources.LogonAsAdminProvidedUserIsNotAnAdmin, Resources.LogonAsAdminWarningCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		private bool CancelAuthentication(string productName) {
			// The second button (No) is the default, so pressing Enter returns to the dialog
			// rather than cancelling. The format gets the product name as {0} and a line break as
			// {1}.
			var result = MessageBox.Show(Parent, string.Format(Resources.LogonAsAdminCancelLogonFormat, productName, Environment.NewLine), Resources.LogonAsAdminWarningCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			return result == DialogResult.Yes;
		}
	}
}
