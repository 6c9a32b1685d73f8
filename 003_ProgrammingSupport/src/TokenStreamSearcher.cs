using System;
using ActiproSoftware.SyntaxEditor;
namespace ProgrammingSupport
{
    public class TokenStreamSearcher
    {
        /// <summary>
        /// Always moves at least one token before testing. On success the stream is left positioned
        /// on the found token.
        /// </summary>
        public static bool FindForward(TokenStream pStream, int nTokenID)
        {
			if(pStream.IsPastEnd) //text etc
				return false; //not found

			Token pToken=null;
			do
			{
				 pStream.Read(); //consume it!
				 pToken=pStream.Peek();
			}while(!(pStream.IsPastEnd) &&  pToken.ID!=nTokenID);

			// If the stream runs out, Peek at the end is still tested.
			return (pToken.ID==nTokenID); // if we found it!
        }

        /// <summary>
        /// Always steps back at least one token and never tests position 0 until it is reached. On
        /// success the stream is left on the match.
        /// </summary>
        public static bool FindBackward(TokenStream pStream, int nTokenID)
        {
			if(pStream.Position==0)	//the very first token.
				return false; //not found



			Token pToken=null;
			do
			{
				 pStream.ReadReverse(); //consume it!
				 pToken=pStream.Peek();
			}while(pStream.Position>0  &&  pToken.ID!=nTokenID);

			return (pToken.ID==nTokenID); // if we found it!
        }
		//pre: 'position' by whatever is set by pre-func not at the end!
        public static bool Find(TokenStream pStream, int nTokenID, bool bForward)
        {
			if(bForward)
				return FindForward(pStream, nTokenID);
			else
				return FindBackward(pStream, nTokenID);
        }

		/// <summary>
		/// Returns the first of the two ids met while scanning backward, or 0 if neither is found.
		/// An id of 0 as an argument cannot be told apart from a miss.
		/// </summary>
		public static Int32 FindBackwardOneOf(TokenStream pStream, int nTokenIDA, int nTokenIDB)
        {
			if(pStream.Position==0)	//the very first token.
				return 0; //none found

			Token pToken=null;
			do
			{
				 pStream.ReadReverse(); //consume it!
				 pToken=pStream.Peek();
			}while(pStream.Position >0  &&  ( pToken.ID!=nTokenIDA && pToken.ID!=nTokenIDB));

			if (pToken.ID == nTokenIDA)
				return nTokenIDA;
			else if (pToken.ID == nTokenIDB)
				return nTokenIDB;

			return 0; //neither found ...
        }

	   

    }//class
}
