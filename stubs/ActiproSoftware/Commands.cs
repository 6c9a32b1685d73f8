// Stands in for the SyntaxEditor library's edit commands: what a key does is an EditCommand that
// the editor runs with a context naming itself, its document and its view.
using System;
using System.Collections.Generic;

namespace ActiproSoftware.SyntaxEditor.Commands
{
	public class EditCommandContext
	{
		internal EditCommandContext(ActiproSoftware.SyntaxEditor.SyntaxEditor editor)
		{
			SyntaxEditor = editor;
		}

		public ActiproSoftware.SyntaxEditor.SyntaxEditor SyntaxEditor { get; private set; }
		public Document Document { get { return SyntaxEditor.Document; } }
		public EditorView View { get { return SyntaxEditor.SelectedView; } }
	}

	public abstract class EditCommand
	{
		public abstract void Execute(EditCommandContext context);
	}

	/// <summary>The command of the Return key.</summary>
	public class InsertLineBreakCommand : EditCommand
	{
		public override void Execute(EditCommandContext context)
		{
			context.View.InsertText("\n");
		}
	}

	/// <summary>Runs the added commands in order.</summary>
	public class MacroCommand : EditCommand
	{
		List<EditCommand> m_commands = new List<EditCommand>();

		public void Add(EditCommand command)
		{
			m_commands.Add(command);
		}

		public override void Execute(EditCommandContext context)
		{
			foreach (EditCommand command in m_commands)
				command.Execute(context);
		}
	}

	/// <summary>The commands of the other keys: typing, deleting, moving the caret, the clipboard.</summary>
	internal class KeyCommand : EditCommand
	{
		Action<EditCommandContext> m_action;

		public KeyCommand(Action<EditCommandContext> action)
		{
			m_action = action;
		}

		public override void Execute(EditCommandContext context)
		{
			m_action(context);
		}
	}
}
