// Stands in for the event arguments and handlers of the SyntaxEditor library's editor control.
using System;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor.Commands;

namespace ActiproSoftware.SyntaxEditor
{
	public delegate void DocumentModificationEventHandler(object sender, DocumentModificationEventArgs e);
	public delegate void KeyTypingEventHandler(object sender, KeyTypingEventArgs e);
	public delegate void SyntaxLanguageEventHandler(object sender, SyntaxLanguageEventArgs e);
	public delegate void TokenMouseEventHandler(object sender, TokenMouseEventArgs e);
	public delegate void TriggerEventHandler(object sender, TriggerEventArgs e);
	public delegate void SmartIndentEventHandler(object sender, SmartIndentEventArgs e);
	public delegate void ContextMenuRequestEventHandler(object sender, ContextMenuRequestEventArgs e);
	public delegate void UserMarginPaintEventHandler(object sender, UserMarginPaintEventArgs e);
	public delegate void UserMarginMouseEventHandler(object sender, UserMarginMouseEventArgs e);

	/// <summary>A change: at Offset, RemovedLength characters gave way to InsertedLength.</summary>
	public class DocumentModificationEventArgs : EventArgs
	{
		internal DocumentModificationEventArgs(int offset, int removedLength, int insertedLength)
		{
			Offset = offset;
			RemovedLength = removedLength;
			InsertedLength = insertedLength;
		}

		public int Offset { get; private set; }
		public int RemovedLength { get; private set; }
		public int InsertedLength { get; private set; }
	}

	/// <summary>Command is what the key will run; a handler may replace it, null runs nothing.</summary>
	public class KeyTypingEventArgs : EventArgs
	{
		internal KeyTypingEventArgs(Keys keyData, EditCommand command)
		{
			KeyData = keyData;
			Command = command;
		}

		public Keys KeyData { get; private set; }
		public EditCommand Command { get; set; }
	}

	public class SyntaxLanguageEventArgs : EventArgs
	{
		internal SyntaxLanguageEventArgs(SyntaxLanguage language)
		{
			Language = language;
		}

		public SyntaxLanguage Language { get; private set; }
	}

	public class TokenMouseEventArgs : EventArgs
	{
		internal TokenMouseEventArgs(Token token, MouseButtons button, bool isCollapsedNode)
		{
			Token = token;
			Button = button;
			IsCollapsedNode = isCollapsedNode;
		}

		public Token Token { get; private set; }
		public MouseButtons Button { get; private set; }
		public bool IsCollapsedNode { get; private set; }
		public bool Cancel { get; set; }
		public string ToolTipText { get; set; }
	}

	public class TriggerEventArgs : EventArgs
	{
		internal TriggerEventArgs(Trigger trigger)
		{
			Trigger = trigger;
		}

		public Trigger Trigger { get; private set; }
	}

	public class SmartIndentEventArgs : EventArgs
	{
		public int IndentAmount { get; set; }
		public bool PerformIndent { get; set; }
	}

	public class ContextMenuRequestEventArgs : EventArgs
	{
		internal ContextMenuRequestEventArgs(Point menuLocation)
		{
			MenuLocation = menuLocation;
		}

		public Point MenuLocation { get; private set; }
	}

	public class UserMarginPaintEventArgs : EventArgs
	{
		public Graphics Graphics { get; internal set; }
		public Font Font { get; internal set; }
		public Rectangle DisplayLineBounds { get; internal set; }
		public Color ForeColor { get; internal set; }
		public int DocumentLineIndex { get; internal set; }
		public bool IsFirstDisplayLineForDocumentLine { get; internal set; }
		public bool IsLastDisplayLineForDocumentLine { get; internal set; }
	}

	public class UserMarginMouseEventArgs : EventArgs
	{
		public EditorView View { get; internal set; }
		public int DisplayLineIndex { get; internal set; }
		public string ToolTipText { get; set; }
		public bool Cancel { get; set; }
	}
}
