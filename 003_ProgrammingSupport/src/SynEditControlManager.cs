/*
 * Exposes the editor manager to COM clients. Each method forwards to the shared
 * SynEditControlManagerImpl instance, catches any exception, shows its text in a message box and
 * returns a neutral value so the exception does not reach the caller. Initialize hands the
 * callback object to the shared instance, and Uninitialize destroys it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Resources;

namespace ProgrammingSupport
{
	/// <summary>
	/// COM clients find this class by this fixed identifier, so changing it breaks existing
	/// registrations.
	/// </summary>
	[GuidAttribute("daffb526-51c6-482f-8628-b5deb500174d")]
	[ComVisibleAttribute(true)]
	public class SynEditControlManager: ISynEditControlManager
	{
    public  int fontHeight
    {
      get
      {
        // Returns 0 rather than failing when there is no shared instance.
        if(SynEditControlManagerImpl.Singleton() != null)
          return SynEditControlManagerImpl.Singleton().fontHeight;
        else
          return 0;
      }
    }

		public bool     Initialize(ISyntaxSupport managerCallback)
		{
			try
			{
				// The callback is set only when a shared instance exists. The method returns false
				// when there is none or when an exception was shown.
				if ( SynEditControlManagerImpl.Singleton() != null )
				{
					SynEditControlManagerImpl.Singleton().CallBack = managerCallback;
					return true;
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}

			return false;
		}

		public void     Uninitialize()
		{
			try
			{
					// Errors raised while destroying are shown rather than thrown, so the caller
					// cannot tell whether destruction succeeded.
					SynEditControlManagerImpl.Destroy();
			}
			catch (Exception ex)
			{
					System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}

		/// Brings the MemberTable up-to-date with the Bravoza model, based  on the specified styles
		public void	SetFolder(string folderName, int folderType)
		{
			try
			{
					// use the folder name to determine the keyword set
					SynEditControlManagerImpl.Singleton().SetFolder(folderName, folderType);
			}
			catch (Exception ex)
			{
					System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}

		/// Specifies the menu-icon representing language elements
		public void	SetTokenIconsBitmap(IntPtr bitmap, int width, int height)
		{
			try
			{
				// The bitmap handle and its size pass through unchanged; any error is shown here
				// and the call returns normally.
				SynEditControlManagerImpl.Singleton().SetTokenIconsBitmap(bitmap, width, height);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}


		public void SetBravozaLanguageDefinition(string bravozaLanguage)
		{
			try
			{
				SynEditControlManagerImpl.Singleton().SetBravozaLanguageDefinition(bravozaLanguage);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}

		/// Set the language definition for comments
		public void	SetCommentLanguageDefinition(string commentLanguage)
		{
			try
			{
					SynEditControlManagerImpl.Singleton().SetCommentLanguageDefinition(commentLanguage);
			}
			catch (Exception ex)
			{
					System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}

		/// loads the global settings using the internal file
		public bool LoadSettings()
		{
			try
			{
                				return SynEditControlManagerImpl.Singleton().LoadSettings();
			}
			catch (Exception ex)
			{
					System.Windows.Forms.MessageBox.Show(ex.ToString());
			}

            // Reached only after a caught exception, so false means either the load itself
            // reported failure or an error was already shown.
            return false;
		}

		public bool StoreSettings()
		{
			try
			{
					return SynEditControlManagerImpl.Singleton().StoreSettings();
			}
			catch (Exception ex)
			{
					System.Windows.Forms.MessageBox.Show(ex.ToString());
			}

            // Like LoadSettings, false covers both a failed store and an exception that was
            // already shown.
            return false;
		}

        /// Opens global settings dialog
        public void ConfigureSettings()
        {
            try
            {
                SynEditControlManagerImpl.Singleton().ConfigureSettings();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        public void ReparseAll()
		{
			try
			{
				SynEditControlManagerImpl.Singleton().ReparseAll();
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}

        public void VerifyVisibility()
		{
			try
			{
				SynEditControlManagerImpl.Singleton().VerifyVisibility();
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}

		public ISynEditControl createSynEditControl()
		{
			try
			{
					return SynEditControlManagerImpl.Singleton().createSynEditControl();
			}
			catch (Exception ex)
			{
					System.Windows.Forms.MessageBox.Show(ex.ToString());
			}

			// Null means creation threw; the message box has already shown the reason.
			return null;
		}
	}
}
