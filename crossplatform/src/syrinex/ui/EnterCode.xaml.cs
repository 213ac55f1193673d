/*
 * Lets the user enter a subscription name and serial code, checks them locally and then hands them
 * to the license refresher for activation. The constructor prefills both fields from the stored
 * subscription. While the user types, OnTextChanged rewrites the code into uppercase hex groups,
 * and OnSubEnterPressed validates the name, the code length, the decoded key and a hash of key
 * number plus name before activating.
 */
using System;
using System.Text;
using syrinex.platform;
using syrinex.util.common;
using Xamarin.Forms;

using Object_Prim = System.Object;
namespace syrinex.ui
{
	public sealed partial class EnterCodePage : Grid
	{
		private readonly String invalidNameMessage = "Ungültiger Name";
		private readonly String invalidCodeMessage = "Ungültiger SN-Wert fomat";

		public EnterCodePage()
		{
			InitializeComponent ();

			// The mobile note is shown only on Android and iOS.
			this.lblMobileNote.IsVisible = PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID || PlatformSupport.CurrentPlatformKind == PlatformKind.IOS;

			DateTime subscrDate;
			String subscrName;
			String subscrCode;
			String subscrExtra;
			global::AppServices.AppServices.Preferences.LoadSubscription (out subscrDate, out subscrName, out subscrCode, out subscrExtra);

			// Fields are prefilled only when a non-empty name was saved; otherwise both stay as
			// the layout defines them.
			if(subscrName != null && subscrName.Length > 0)
			{
				this.entrSubscrName.Text = subscrName ?? "";
				this.entrSubscrCode.Text = subscrCode ?? "";
			}
		}

		// ui handler

		public void OnSubEnterPressed(Object_Prim sender, System.EventArgs e)
		{
			LicenseRefresher licenseRefresher = global::AppServices.AppServices.LicenseRefresher;

			String name = this.entrSubscrName.Text.Trim();
			String code = this.entrSubscrCode.Text;

			// The name is trimmed first, so surrounding spaces do not count toward the minimum of
			// three characters.
			if(name.Length < 3)
			{
				this.lblError.Text = this.invalidNameMessage;
				return;
			}

			// Twenty-nine is the full length OnTextChanged produces: five groups of five
			// characters joined by four dashes.
			if(code.Length != 29)
			{
				this.lblError.Text = this.invalidCodeMessage;
				return;
			}

			int keyNumber;
			int keyHash;

			if(!licenseRefresher.TryDecodeKey(code, out keyNumber, out keyHash))
			{
				this.lblError.Text = this.invalidCodeMessage;
				return;
			}

			// hash check

			String hashInput = keyNumber.ToString("<key-number-format>") + "<separator>" + name;
			byte[] hashBytes = Encoding.UTF8.GetBytes(hashInput);

			Int32 computedHash;

			// Each byte is read unsigned and folded in as hash*31+byte; for a single byte 0x41 the
			// result is 17*31+65 = 592.
			Int32 hash = 17;
			// Overflow is fine, just wrap
			foreach(var bt1 in hashBytes)
				hash = hash * 31 + (0xff & bt1);

			computedHash = hash;

			// A mismatch rejects the code before any activation is attempted.
			if(keyHash != computedHash)
			{
				this.lblError.Text = this.invalidCodeMessage;
				return;
			}

			string activationError;

			activationError = licenseRefresher.ActivateKey(name, code);

			// The refresher is woken whether or not activation reported an error.
			licenseRefresher.WakeUp ();

			if(activationError != null && activationError.Length > 0)
			{
				this.lblError.Text = activationError;
				return;
			}

			SyncStatePage.Current.Refresh ();
		}

		/// <summary>
		/// Keeps digits, uppercases a to f, drops every other character and caps the text at 29;
		/// for example "abc12345" becomes "ABC12-345".
		/// </summary>
		private void OnTextChanged(Object_Prim sender, TextChangedEventArgs e)
		{
			this.lblError.Text = "";
			String evalstr = this.entrSubscrCode.Text ?? "";
			char[] chars = evalstr.ToCharArray();

			StringBuilder formatted = new StringBuilder();
			foreach(char ch in chars)
			{
				// A dash is added before the sixth, twelfth, eighteenth and twenty-fourth
				// characters.
				if((formatted.Length + 1) % 6 == 0)
					formatted.Append('-');

				if(ch == '0' || ch == '1' || ch == '2' || ch == '3' || ch == '4' || ch == '5' || ch == '6' || ch == '7' || ch == '8' || ch == '9')
					formatted.Append(ch);
				else if(ch == 'A' || ch == 'a')
					formatted.Append('A');
				else if(ch == 'B' || ch == 'b')
					formatted.Append('B');
				else if(ch == 'C' || ch == 'c')
					formatted.Append('C');
				else if(ch == 'D' || ch == 'd')
					formatted.Append('D');
				else if(ch == 'E' || ch == 'e')
					formatted.Append('E');
				else if(ch == 'F' || ch == 'f')
					formatted.Append('F');

				if(formatted.Length >= 29)
					break;
			}

			String result = formatted.ToString();

			// limit length
			if(!evalstr.Equals(result, StringComparison.Ordinal))
			{
				// set carret position if at end of text
				bool needsfixing = e.OldTextValue != null && entrSubscrCode.CursorPosition == e.OldTextValue.Length;
				this.entrSubscrCode.Text = result;
				if(needsfixing)
					ThreadUtils.StartBackgroundThread("EnterCodeCursor", () => { 
						Device.BeginInvokeOnMainThread (MoveCursorToEnd);
					});
			}
		}

		/**
		 * IMPLEMENTATION for text changed
		 */
		private void MoveCursorToEnd()
		{
			int textLength = (this.entrSubscrCode.Text ?? "").Length;
			entrSubscrCode.CursorPosition = textLength;
		}
	}
}
