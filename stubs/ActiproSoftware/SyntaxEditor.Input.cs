// Stands in for the SyntaxEditor library's editor control, the part that serves the IntelliPrompt
// work: the language's triggers, the keys of the open popups, the mouse events on tokens, the hover
// tips of the tokens and of the user margin's lines, and the context-menu request by a right click
// (in the text or a margin) or the menu key.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor
{
	public partial class SyntaxEditor
	{
		Timer m_hoverTimer;
		Token m_hoverToken;
		int m_hoverMarginLine = -1;
		Point m_hoverPoint;
		TipPopup m_hoverTip = new TipPopup();

		/// <summary>The open popups and the snippet session take their keys; the menu key asks for the context menu.</summary>
		bool InterceptKey(Keys keyData)
		{
			HideHoverTip();
			if (m_intelliPrompt.HandleKey(keyData))
				return true;
			if (keyData == Keys.Apps || keyData == (Keys.Shift | Keys.F10))
			{
				Rectangle caret = m_view.GetCharacterBounds(m_caret.Offset);
				RequestContextMenu(new Point(caret.Left, caret.Bottom));
				return true;
			}
			return false;
		}

		/// <summary>After a key's command: the member list follows the caret.</summary>
		void AfterCommand()
		{
			m_intelliPrompt.MemberList.Follow();
		}

		/// <summary>A typed character raises the trigger defined for it in the state of the token it became part of.</summary>
		void AfterTyped(char c)
		{
			SyntaxLanguage language = m_document.Language;
			int index = m_document.Tokens.IndexOf(m_caret.Offset - 1);
			if (language == null || Trigger == null || m_caret.Offset == 0 || index >= m_document.Tokens.Count)
				return;
			string state = m_document.Tokens[index].LexicalState.Key;
			Trigger trigger = language.Triggers.Find(known => known.Character == c.ToString()
				&& (known.StateKeys.Count == 0 || known.StateKeys.Contains(state)));
			if (trigger != null)
				Trigger(this, new TriggerEventArgs(trigger));
		}

		void RequestContextMenu(Point location)
		{
			if (ContextMenuRequested != null)
				ContextMenuRequested(this, new ContextMenuRequestEventArgs(location));
		}

		/// <summary>The display line under a point, or -1 below the last one.</summary>
		int DisplayLineAt(Point location)
		{
			int line = m_firstLine + location.Y / LineHeight;
			return location.Y >= 0 && line < DisplayStarts().Count ? line : -1;
		}

		/// <summary>The token under a point of the text, or null.</summary>
		Token TokenAt(Point location)
		{
			int line = DisplayLineAt(location);
			if (location.X < TextAreaLeft || line < 0)
				return null;
			List<int> starts = DisplayStarts();
			int offset = OffsetAt(starts, line, (int)((location.X - TextLeft) / CharWidth));
			int index = m_document.Tokens.IndexOf(offset);
			return offset < DisplayEnd(starts, line) && index < m_document.Tokens.Count ? m_document.Tokens[index] : null;
		}

		/// <summary>
		/// A press closes the member list and pick list; a right click asks for the context menu,
		/// another press is offered to TokenMouseDown, whose Cancel keeps the caret where it is.
		/// </summary>
		bool MouseDownHandled(MouseEventArgs e)
		{
			ClosePopups();
			if (e.Button == MouseButtons.Right)
			{
				RequestContextMenu(e.Location);
				return true;
			}
			Token token = TokenAt(e.Location);
			if (token == null || TokenMouseDown == null)
				return false;
			TokenMouseEventArgs args = new TokenMouseEventArgs(token, e.Button, false);
			TokenMouseDown(this, args);
			return args.Cancel;
		}

		/// <summary>
		/// The mouse resting for the hover time on a token raises TokenMouseHover, on a line of the
		/// user margin UserMarginMouseHover.
		/// </summary>
		void TrackHover(Point location)
		{
			Token token = TokenAt(location);
			int marginLine = UserMarginLineAt(location);
			if (token == m_hoverToken && marginLine == m_hoverMarginLine)
				return;
			HideHoverTip();
			m_hoverToken = token;
			m_hoverMarginLine = marginLine;
			m_hoverPoint = location;
			if (m_hoverTimer == null)
			{
				m_hoverTimer = new Timer();
				m_hoverTimer.Interval = SystemInformation.MouseHoverTime;
				m_hoverTimer.Tick += HoverTimer_Tick;
			}
			if ((token != null || marginLine >= 0) && !m_dragging)
				m_hoverTimer.Start();
		}

		// A handler that sets Cancel and a text gets the text shown below the mouse.
		void HoverTimer_Tick(object sender, EventArgs e)
		{
			m_hoverTimer.Stop();
			string text = m_hoverToken != null ? TokenHoverText(m_hoverToken) : UserMarginHoverText(m_hoverMarginLine);
			if (!string.IsNullOrEmpty(text))
			{
				m_hoverTip.Markup = text;
				m_hoverTip.ShowAt(this, new Point(m_hoverPoint.X, m_hoverPoint.Y + LineHeight), LineHeight * 2);
			}
		}

		string TokenHoverText(Token token)
		{
			if (TokenMouseHover == null)
				return null;
			TokenMouseEventArgs args = new TokenMouseEventArgs(token, MouseButtons.None, false);
			TokenMouseHover(this, args);
			return args.Cancel ? args.ToolTipText : null;
		}

		void HideHoverTip()
		{
			if (m_hoverTimer != null)
				m_hoverTimer.Stop();
			m_hoverTip.Visible = false;
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			m_hoverToken = null;
			m_hoverMarginLine = -1;
			HideHoverTip();
		}

		/// <summary>The editor lost the focus or was clicked: the popups close, the info tip is the program's.</summary>
		void ClosePopups()
		{
			HideHoverTip();
			m_intelliPrompt.MemberList.Cancel();
			m_intelliPrompt.CodeSnippets.ClosePicker();
		}

		/// <summary>Returns the Cancel a handler set.</summary>
		internal bool RaiseMemberListClosing(bool cancel)
		{
			CancelEventArgs args = new CancelEventArgs(cancel);
			if (IntelliPromptMemberListClosing != null)
				IntelliPromptMemberListClosing(this, args);
			return args.Cancel && !cancel;
		}

		internal void RaiseMemberListClosed(bool cancel)
		{
			if (IntelliPromptMemberListClosed != null)
				IntelliPromptMemberListClosed(this, new CancelEventArgs(cancel));
		}

		/// <summary>The selected item changed and wants its description.</summary>
		internal void RaiseMemberListItemEvents()
		{
			if (IntelliPromptMemberListSelectedItemChanged != null)
				IntelliPromptMemberListSelectedItemChanged(this, EventArgs.Empty);
			if (IntelliPromptMemberListItemDescriptionRequested != null)
				IntelliPromptMemberListItemDescriptionRequested(this, EventArgs.Empty);
		}
	}
}
