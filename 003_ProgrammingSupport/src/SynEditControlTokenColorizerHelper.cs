/*
 * Wraps a SynEditControl so token colorizing code can read the editor's accessor nodes and caret
 * offset through one object, and adds an auto-collapse flag that starts true.
 */
namespace ProgrammingSupport {
    public class SynEditControlTokenColorizerHelper : TokenColorizerHelper {
        protected SynEditControl m_SyntaxEditor;
        protected bool m_bAutoCollapseAllBlockNodes;

        public SynEditControlTokenColorizerHelper(SynEditControl syntaxEditor)
        {
            m_SyntaxEditor = syntaxEditor;
            m_bAutoCollapseAllBlockNodes = true;
        }

        public MemberTable[] AccessorNodes {
            get {
                return m_SyntaxEditor.AccessorNodes;
            }
        }
        /// <summary>
        /// Read from the editor on each get, so it follows the caret rather than holding a
        /// snapshot.
        /// </summary>
        public int CurrentCaretOffset {
            get {
                return m_SyntaxEditor.CaretOffset;
            }
        }
        public bool AutoCollapseAllBlockNodes {
            get {
                return m_bAutoCollapseAllBlockNodes;
            }
            set {
                m_bAutoCollapseAllBlockNodes = value;
            }
        }
    }
}
