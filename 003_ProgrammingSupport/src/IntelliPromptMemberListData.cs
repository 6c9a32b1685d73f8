/*
 * Carries one public flag, SetLastCompletedToken, left false by the empty constructor.
 */
namespace ProgrammingSupport {
    public class IntelliPromptMemberListData 
    {
        public IntelliPromptMemberListData()
        {
        }
        public bool SetLastCompletedToken;
    }
}
