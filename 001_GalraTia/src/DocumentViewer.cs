using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AimmsNetContainer;
using System.Security.Permissions;
using System.Runtime.InteropServices;


namespace GalraTia
{
	#region Document Viewer
    

    /// <summary>
    /// Hosts a WebBrowser that shows the document at the model's "Document URL" and, when "Update
    /// URL string parameter" is nonzero, writes the visited address back to it.
    /// </summary>
    [ComVisible(true)]
    [Guid("5eca2f63-0181-4364-8b7f-f32703fc4b58")]
    public class DocumentViewer : System.Windows.Forms.UserControl, IAimmsNetObject
	{
        public DocumentViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        #region Container Registration
        private IAimmsNetContainer m_Container;
		private IAimmsNetSimpleProperty m_URL = null;
        private System.Windows.Forms.WebBrowser m_Browser;
        private IAimmsNetSimpleProperty m_UpdateURL = null;
        private IAimmsNetSimpleProperty m_ContextMenu = null;
        private IAimmsNetSimpleProperty m_AllowNavigation = null;
        private IAimmsNetSimpleProperty m_EnableScrollbars = null;

        public int Characteristics
        {
		    get
			{
                return 23;
            }
		}

        public int BackGroundColorID
        {
			get
			{
				return 0;
			}
		}

        /// <summary>
        /// Takes whatever size it is given; the browser is docked to fill the control.
        /// </summary>
        public void PreferredSize(int inputSizeX, int inputSizeY, out int preferredSizeX, out int preferredSizeY)
        {
            preferredSizeX = inputSizeX;
            preferredSizeY = inputSizeY;
        }

        /// <summary>
        /// No cross-property checks exist here, so every tab is always accepted.
        /// </summary>
        public bool CheckProperties(int TabID, out int Location, out int index, out string errMessage)
        {
            Location = 0;
            index = 0;
            errMessage = "";
            return true;
        }

        /// <summary>
        /// Keyword lists are "No" then "Yes", so the stored element index is 0 for No and 1 for
        /// Yes; NotifyNewData reads that index as an int and treats any nonzero value as enabled.
        /// </summary>
        public void CreatePropertyTree(AimmsNetContainer.IAimmsNetContainer container) 
        {
			m_Container = container;
			AimmsNetContainer.IAimmsNetPropertyCategory mainCategory = m_Container.AddMainCategory(1,"Contents");
            m_URL = mainCategory.AddSimpleProperty(2, "Document URL", AimmsNetContainer.PropertyValueType.ValueTypeSTRING, 0);
            m_UpdateURL = mainCategory.AddSimpleProperty(3, "Update URL string parameter", AimmsNetContainer.PropertyValueType.ValueTypeINTEGER, 0);
            m_AllowNavigation = mainCategory.AddSimpleProperty(5, "Allow Navigation", PropertyValueType.ValueTypeELEMENT, 0);

            string[] keywords = { "No", "Yes" };
            m_AllowNavigation.SetKeywords(keywords);
            m_AllowNavigation.SetDefault(keywords[1]);

            m_ContextMenu = mainCategory.AddSimpleProperty(4, "Enable Browser Context Menu", PropertyValueType.ValueTypeELEMENT, 0);
            m_ContextMenu.SetKeywords(keywords);
            m_ContextMenu.SetDefault(keywords[1]);

            m_EnableScrollbars = mainCategory.AddSimpleProperty(15, "Enable Scrollbars", PropertyValueType.ValueTypeELEMENT, 0);
            m_EnableScrollbars.SetKeywords(keywords);
            m_EnableScrollbars.SetDefault(keywords[1]);
		}

        public bool IsUserSwitchPropertyInvisible(int propId, int index)
        {
            return false;
        }

        public void DetachNotify()
        {
        }
        #endregion

        /// <summary>
        /// Every failure is swallowed, so a bad address or a missing property leaves the browser as
        /// it was instead of raising into the host.
        /// </summary>
        public void NotifyNewData(int onlyDataChange) 
        {
            try
            {
                object file = m_URL.get_Value(0);

                m_Browser.Visible = true;
                // Navigation is turned on before any Navigate call, or a previous "No" would block
                // loading the new document; the user setting is reapplied in DocumentCompleted or
                // in the same-address branch.
                m_Browser.AllowNavigation = true;

                string strFileName;
                if (Variant.ToString(file, out strFileName))
                {
                    string realFileName;
                    try
                    {
                        // Expand relative 'strFileName' to absolute path. Relative paths are not handled well (uri.Reference exception)
                        realFileName = System.IO.Path.GetFullPath(strFileName);
                    }
                    catch (System.Exception)
                    {
                        // A null result sends the raw string to the browser, which keeps web
                        // addresses and other strings that are not valid paths usable.
                        realFileName = null;
                    }

                    string actualFileNameToUse;
                    if ((realFileName != null) && System.IO.File.Exists(realFileName))
                    {
                        actualFileNameToUse = realFileName;
                    }
                    else
                    {
                        // Revert back to original value (using an relative filename, or an http:// address)
                        actualFileNameToUse = strFileName;
                    }

                    // Avoid Navigate(filename) if possible - This makes it possible to use internal #hyperlinks from the main Aimms document
                    // A local file is compared by its path, as the browser holds it as a file:// address.
                    if (m_Browser.Url == null || (m_Browser.Url.ToString() != actualFileNameToUse
                        && !(m_Browser.Url.IsFile && m_Browser.Url.LocalPath == actualFileNameToUse)))
                    {
                        // Going through about:blank first lets the later Navigate load even when
                        // the browser would otherwise treat it as a repeat.
                        m_Browser.Navigate("about:blank");
                        m_Browser.Navigate(actualFileNameToUse);
                    }
                    else
                    {
                        // The document is not reloaded here, so DocumentCompleted will not fire
                        // and the navigation setting has to be applied directly.
                        ApplyAllowNavigation();
                    }
                }
                else
                {
                    // A value that cannot be read as a string clears the view.
                    m_Browser.Navigate("about:blank");
                }
                // Context menu and scrollbar options are applied only when the model reports a
                // change; a value that is not a readable int counts as 1, matching the "Yes"
                // default.
                if (m_ContextMenu.IsChanged(0))
                {
                    int showContextMenu;
                    if (!Variant.ToInt(m_ContextMenu.ValueOrDefault(0), out showContextMenu))
                    {
                        showContextMenu = 1;
                    }
                    m_Browser.IsWebBrowserContextMenuEnabled = (showContextMenu != 0);
                }
                if (m_EnableScrollbars.IsChanged(0))
                {
                    int showScrollbars;
                    if (!Variant.ToInt(m_EnableScrollbars.ValueOrDefault(0), out showScrollbars))
                    {
                        showScrollbars = 1;
                    }
                    m_Browser.ScrollBarsEnabled = (showScrollbars != 0);
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Unreadable values count as 1, so navigation stays allowed unless "No" (0) is set
        /// explicitly.
        /// </summary>
        private void ApplyAllowNavigation()
        {
            int navi;
            if (!Variant.ToInt(m_AllowNavigation.ValueOrDefault(0), out navi))
            {
                navi = 1;
            }
            m_Browser.AllowNavigation = (navi != 0);
        }

        // Called when the webbrowser control has completed the document, 'navigate' calls and all subdocuments
        private void m_Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                // DocumentCompleted also fires for frames and subdocuments; only the event for the
                // top-level address carries on.
                if (!e.Url.Equals(m_Browser.Url))
                {
                    return;
                }

              if (e.Url.ToString() != "about:blank")
              {
                // If we go back to blank page, skip defining the new allow navigation - otherwise, we cannot go back to the original file anymore.
                ApplyAllowNavigation();
              }

                // Update 'URL' parameter in Aimms to make sure that it is synced with the browser
                if (m_URL != null && m_URL.Updatable(0))
                {
                    bool updateParameters;
                    if (!Variant.ToBool(m_UpdateURL.get_Value(0), out updateParameters))
                        updateParameters = false;

                    if (updateParameters)
                    {
                        string strFileName;
                        if (!Variant.ToString(m_URL.get_Value(0), out strFileName))
                            strFileName = "";

                        string newUrlString = e.Url.ToString();
                        // Skipping an equal value avoids a needless write back into the model, and
                        // about:blank is never stored because it is only the step used when
                        // reloading.
                        if ((newUrlString != strFileName) && (newUrlString != "about:blank"))
                        {
                            m_URL.put_Value(0, newUrlString);
                        }
                    }
                }
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Links that would open a new window are sent to the system default browser when they are
        /// http or https addresses.
        /// </summary>
        private void OnNewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Uri linkLoc = new Uri(m_Browser.Document.ActiveElement.GetAttribute("href"));
                if (linkLoc.Scheme != Uri.UriSchemeHttp && linkLoc.Scheme != Uri.UriSchemeHttps)
                {
                    // Only web addresses are handed to the default browser; other links stay with the internal browser
                    e.Cancel = false;
                    return;
                }
                // Open new window from internal browser and kill new window creation
                e.Cancel = true;
                System.Diagnostics.Process.Start(linkLoc.AbsoluteUri);
            }
            catch (System.SystemException)
            {
                // No need for a user message, no new window will be opened and that will inform the user enough im my opinion.
                e.Cancel = false;
            }
        }
        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.m_Browser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // m_Browser
            // 
            this.m_Browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_Browser.Location = new System.Drawing.Point(0, 0);
            this.m_Browser.MinimumSize = new System.Drawing.Size(20, 20);
            this.m_Browser.Name = "m_Browser";
            this.m_Browser.Size = new System.Drawing.Size(150, 150);
            this.m_Browser.TabIndex = 0;
            this.m_Browser.Url = new System.Uri("", System.UriKind.Relative);
            this.m_Browser.WebBrowserShortcutsEnabled = false;
            this.m_Browser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.m_Browser_DocumentCompleted);
            this.m_Browser.NewWindow += new System.ComponentModel.CancelEventHandler(this.OnNewWindow);
            // 
            // DocumentViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_Browser);
            this.Name = "DocumentViewer";
            this.ResumeLayout(false);

        }
		#endregion
		#endregion

	}

    #endregion
}
