/*
 * Walks a SyntaxEditor token stream with a recursive-descent recognizer for Bravoza statements; as
 * it consumes names it looks them up in member tables and attaches the found Member and its
 * highlighting style to the token. MatchStatement is the entry point: it tries property
 * statements, then option statements, then a single keyword, then expressions. Expressions recurse
 * through literals, operators, references with argument lists, tuples, if blocks and unit
 * expressions. All matchers share the current scope, the current prefix table and a stack of
 * argument owners, so each name is resolved in the table of the name before it. A small cache of
 * look-ahead token IDs sits beside the stream, and every consuming read clears it.
 */
using System;
using System.Collections;
using ActiproSoftware.SyntaxEditor;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;




namespace ProgrammingSupport
{
   /// <summary>
   /// Tells DetermineMember which lookup a name gets.
   /// </summary>
   class TokenHint
   {
        /// <summary>
        /// These values are passed as nHint; DetermineMember treats any value not listed here the
        /// same as NONE.
        /// </summary>
        public const int NONE = 0;
        public const int PROPERTY = 1;
        public const int ARGUMENT = 2;
        public const int OPTION = 3;
        public const int UNIT = 4;
   }

   /// <summary>
   /// The fields below are shared by every matcher, so parsing calls on this instance must not
   /// interleave across two streams.
   /// </summary>
   class TokenColorizer
   {
        /// <summary>
        /// Supplies the caret offset and the accessor tables, both read again on each Reset.
        /// </summary>
        protected TokenColorizerHelper m_pTokenColorizerHelper;
        protected int m_currentCaretOffset;
        /// <summary>
        /// Option names start in this table; MatchOptionName uses it, and it is the fallback for
        /// OPTION lookups that have no prefix.
        /// </summary>
        protected MemberTable          m_prefixOption;
        protected MemberTable          m_prefixRootSystem;
        protected MultiMemberTable     m_prefixRoot;  //the root node for all stuff prefixed with '::' 
        /// <summary>
        /// Lookup order used when no prefix is set: the helper-supplied tables come first and the
        /// system table last, and the first table that knows a name wins.
        /// </summary>
        public    MemberTable[]        m_accessorNodes;
        /// <summary>
        /// The table the next identifier is looked up in; null means search all of m_accessorNodes.
        /// It is set from each matched identifier's member table and cleared at commas, at
        /// statement starts and while skipping tokens.
        /// </summary>
        public    IMemberTable         m_currentPrefixNode;
        /// <summary>
        /// Member of the last matched identifier; MatchArguments pushes it as the owner of the
        /// argument list that follows.
        /// </summary>
        public    Member               m_currentScope;
        /// <summary>
        /// Result when no lookup succeeds; DetTypeAndStyle compares it by reference to spot
        /// unresolved names.
        /// </summary>
        public    Member               m_UnknownMember;
        private   HighlightingStyle    m_TextAtCaretStyle;
        protected Stack<int>           m_ArgNoStack;
        /// <summary>
        /// Owners of nested argument lists, innermost on top; argument names and label literals are
        /// resolved against the top entry.
        /// </summary>
        protected Stack<Member>        m_ArgOperator;
        /// <summary>
        /// IDs of the next valid tokens, where index 0 is the token at the current position.
        /// </summary>
        private   LookAheadItem[]      m_arrayLookAheadCache;
        /// <summary>
        /// Highest filled cache index; -1 means the cache is empty and the next LookAhead rebuilds
        /// it.
        /// </summary>
        private   int                  m_nActiveCache;
        /// <summary>
        /// LookAhead accepts distances only from 0 up to this value minus one.
        /// </summary>
        private   int                  m_nMaxCache;
        
     /// <summary>
     /// Reset runs at once, so the helper and SynEditControlManagerImpl must already be able to
     /// supply the caret offset, tables and styles.
     /// </summary>
     public TokenColorizer(TokenColorizerHelper pTokenColorizerHelper)
      {
          
          //set the tokinColorizer Helper 
          m_pTokenColorizerHelper=pTokenColorizerHelper;

          //prime it ;-)
          Reset();
      }

      public void Reset()
      {
          // The caret offset is read only here, so IsTokenAtCaret and label styling see the caret
          // as it was at the last Reset.
          m_currentCaretOffset=m_pTokenColorizerHelper.CurrentCaretOffset;
        //get the child table for all 'option' stuff .... 
        m_prefixOption      = SynEditControlManagerImpl.Singleton().GetOptionTable();
        //this is the root table for all user defined identifiers
        MemberTable prefixRootUser   = SynEditControlManagerImpl.Singleton().GetUserTable();     

        //now the child table for all system defined stuff
        m_prefixRootSystem     = SynEditControlManagerImpl.Singleton().GetSystemTable();     //all system stuff is in here 

        //so the root that contains both the user defined identifiers and the system defined identifiers which 
        //are optionally prefixed with '::' contains these two tables, it does not contain
        //the option member table.

        IMemberTable[]  tableSource=new IMemberTable[2];
        tableSource[0]=prefixRootUser;
        tableSource[1]=m_prefixRootSystem;

        m_prefixRoot     = SynEditControlManagerImpl.Singleton().GetMemberTable(tableSource);

        //the unknown member is not contained in a member table, we keep it so
        m_UnknownMember=new Member();
        // The null table means that after an unresolved name, the next name falls back to
        // searching every accessor table.
        m_UnknownMember.m_MemberTable=null;
        m_UnknownMember.m_HighlightStyle=SynEditControlManagerImpl.Singleton().GetUnknownStyle();
        m_TextAtCaretStyle=SynEditControlManagerImpl.Singleton().GetPartialStyle();
          

          //first one is the highest priority, the tokens are only looked up in it
         //if the stream is pre-empted with a '.' token, the user then has the choice 
         //of inserting a '::' token or a '.' token, if the first is chosen then
         //only the first two tables in the field m_accessorNodes are look at,
         //if '.' is chosen then the first three member tables are considered.
         //if no '.' is found, then the first two (fist node and m_prefixRootSystem_) 
         //comprise the look up node for the next token in the stream


          m_currentPrefixNode=null;
          m_currentScope = null;//the state of the stream parser machine!
        

          

          // Example: with three helper tables the array has four entries, indices 0 to 2 from the
          // helper and index 3 the system table.
          m_accessorNodes=new MemberTable[m_pTokenColorizerHelper.AccessorNodes.Length+1]; //one extra for the builtIn stuff
          for(int i=0; i<m_pTokenColorizerHelper.AccessorNodes.Length; i++)
          {
              m_accessorNodes[i]=m_pTokenColorizerHelper.AccessorNodes[i];
          }
          m_accessorNodes[m_pTokenColorizerHelper.AccessorNodes.Length]=m_prefixRootSystem;

            //we keep track of parameter passing on a stack ( we have a recursive grammar) !)
            m_ArgNoStack      = new Stack<int>();
            m_ArgOperator     = new Stack<Member>();
            // The matchers call LookAhead with distance 0 or 1 only, well inside eight slots.
            m_nMaxCache = 8;
            m_arrayLookAheadCache=new LookAheadItem[m_nMaxCache];
            m_nActiveCache = -1;


       }

      /// <summary>
      /// True when the caret lies from StartOffset up to one past EndOffset, so a caret just after
      /// the last character still counts. Example: StartOffset 10 and EndOffset 14 give true for a
      /// caret at 10 through 15 and false at 16.
      /// </summary>
      private bool IsTokenAtCaret(Token pToken)
      {
        return  pToken.StartOffset <= m_currentCaretOffset && !(m_currentCaretOffset>pToken.EndOffset + 1);
      }

      /// <summary>
      /// Identifiers and function names both begin a reference and can serve as argument names.
      /// </summary>
      private bool IsIdentifierComponentToken(int tokenID)
        {
        if(tokenID==BravozaTokenIds.IdentifierToken || tokenID==BravozaTokenIds.FunctionToken)
            return true;
        return false;
        }




    private bool IsIdentifierComponentToken(Token pToken)
       {
            return IsIdentifierComponentToken(pToken.ID);
       }
      
      
     /// <summary>
     /// A null table leaves tokenInfo as it was, so the caller's unknown member is kept.
     /// </summary>
     private void LookupArgument(IMemberTable  table, string tokenText, ref Member tokenInfo)      
     {
          if (table!=null)
             table.lookupArgument(tokenText, ref tokenInfo);
     }

    private void LookupProperty(IMemberTable  table, string tokenText, ref Member tokenInfo)      
     {
          if (table!=null)
             table.lookupProperty(tokenText, ref tokenInfo);
     }

     /// <summary>
     /// With a prefix, only that table is asked; the flag passed is true when the prefix is one of
     /// the accessor tables and false otherwise, for example for the '::' root or a member's own
     /// table. With no prefix, each accessor table is asked in order and the first hit ends the
     /// search.
     /// </summary>
     private bool LookupToken (MemberTable[] accessorTree, IMemberTable prefix, string strToken, ref Member member)
	 {
		if(prefix!= null)
		{
            int Index=-1;
			for(int i=0; i< accessorTree.Length; i++ )
				if(Object.ReferenceEquals(prefix, accessorTree[i]))
					Index=i;
			if(Index==-1)
				return prefix.lookupToken(strToken,false, ref member);
			else
				return prefix.lookupToken(strToken,true, ref member);
    	}
    	else
    	{//look through all tables
	    	//check in order if table found
			for(int i=0; i< accessorTree.Length; i++ )
			 if(accessorTree[i].lookupToken(strToken,true, ref member))
				 return true;
    	}
        return false;
    }



    /// <summary>
    /// Uses the same search order as LookupToken, but a given prefix table is asked without any
    /// flag.
    /// </summary>
    private bool LookupUnit (MemberTable[] accessorTree, IMemberTable prefix, string strToken, ref Member member)
	{
		if(prefix!= null)
		{
		        return prefix.lookupUnit(strToken,ref member);
    	}
    	else
    	{//look through all tables
	    	//check in order if table found
			for(int i=0; i< accessorTree.Length; i++ )
			 if(accessorTree[i].lookupUnit(strToken, ref member))
				 return true;
    	}
        return false;
    }



    /// <summary>
    /// Starts from the unknown member and lets the chosen lookup replace it through ref. PROPERTY
    /// and ARGUMENT search only the given table, OPTION uses the option table when no prefix is
    /// set, UNIT tries units before tokens, and NONE tries tokens before units. Example: a name in
    /// unit state with no prefix goes through LookupUnit over all accessor tables, then LookupToken
    /// over the same tables if that fails.
    /// </summary>
    private Member DetermineMember(string tokenText, IMemberTable prefixNode, int nHint)
    {
       Member tokenInfo=this.m_UnknownMember;
       switch(nHint)
       {
           case TokenHint.PROPERTY:
              LookupProperty(prefixNode, tokenText, ref tokenInfo);
              break;
           case TokenHint.ARGUMENT:
              LookupArgument(prefixNode, tokenText, ref tokenInfo);
              break;
           case TokenHint.OPTION:
               if (prefixNode==null)
                   LookupToken (m_accessorNodes, m_prefixOption, tokenText,  ref tokenInfo);
               else
                   LookupToken (m_accessorNodes,  prefixNode, tokenText,  ref tokenInfo);      

              break;
           case TokenHint.UNIT:
              if(!LookupUnit(m_accessorNodes, prefixNode, tokenText, ref tokenInfo))
                  LookupToken(m_accessorNodes, prefixNode, tokenText, ref tokenInfo); //nothing found, so we take what we can get!
              break;
           case TokenHint.NONE:
           default:
              //first try token node (huge lookup tables, very fast lookup)
              if(!LookupToken (m_accessorNodes, prefixNode, tokenText, ref tokenInfo)) //nothing found, we tried the fast one
                  LookupUnit(m_accessorNodes, prefixNode, tokenText, ref tokenInfo); //so slowly try unit lookup
              break;
       }
       return tokenInfo;

    }




    /// <summary>
    /// Stores the resolved member on every token but restyles only IdentifierTokens. An unresolved
    /// identifier touching the caret gets the partial style instead of the unknown member's style.
    /// </summary>
    private  Member DetTypeAndStyle(Token token, string tokenText,  IMemberTable prefixNode, int nHint)
    {

        // Example: a LabelWordToken with text abc is looked up as 'abc'.
        if (nHint==TokenHint.OPTION && token.ID==BravozaTokenIds.LabelWordToken)
               tokenText="'"+tokenText+"'"; //it is a label word token that was intended 

        Member memberInfo=DetermineMember( tokenText,  prefixNode, nHint);

        token.SemanticParseData=memberInfo; //store
        if (token.ID==BravozaTokenIds.IdentifierToken)
        {
             if(Object.ReferenceEquals(memberInfo, m_UnknownMember) && IsTokenAtCaret(token) )
                   token.CustomHighlightingStyle=m_TextAtCaretStyle; //we can classify it as a 'in-writing identifier'
             else
                 token.CustomHighlightingStyle=memberInfo.m_HighlightStyle;
        }
        return memberInfo;
    }




      /// <summary>
      /// Tokens with these IDs are skipped by every skipping helper, whatever their lexical state.
      /// </summary>
      private bool IsGeneralDefaultToken(Token token)
    {
        switch(token.ID)
        {
            case BravozaTokenIds.DefaultToken:
            case BravozaTokenIds.UnitDefaultToken:
            case BravozaTokenIds.CommentStartToken:
            case BravozaTokenIds.CommentEndToken:
            case BravozaTokenIds.MultiLineCommentStartToken:
            case BravozaTokenIds.MultiLineCommentEndToken:
                return true;
            default:
                return false;
        }
    }
    /// <summary>
    /// Tokens in any other state, such as string, comment, label or data states, are skipped by the
    /// skipping helpers and by LookAhead. Only ConsumeTo, ConstructTo and ApplyAndConsumeTo walk
    /// over them.
    /// </summary>
    private bool IsInvalidState(Token token)
    {
        switch(token.LexicalState.ID)
        {
            case BravozaStateIds.DefaultState:        
            case BravozaStateIds.UnitState:
            case BravozaStateIds.UnitExpressionState:
            case BravozaStateIds.BracketStartDefaultState:
            case BravozaStateIds.PropertyState:
            case BravozaStateIds.OptionState:
            case BravozaStateIds.NextOptionState:
            case BravozaStateIds.OptionValueState:
                return false;
            default:
                return true;
        }
    }


	
 	// Skip tokens which are irrelevant
    private Token NextValidStateNonWhiteSpaceToken(TokenStream tokenStream)
    {
	   // Advances past skippable tokens and clears the prefix at each one, so a name after a
	   // skipped token is not resolved in the previous scope. Returns the next token, or null at
	   // the end of the stream.
	   Token pToken=tokenStream.Peek();
       while ( !tokenStream.IsPastEnd && (IsGeneralDefaultToken(pToken) || IsInvalidState(pToken)))
       {
          this.m_currentPrefixNode=null;
          this.ConsumeSingle(tokenStream);
          pToken=tokenStream.Peek();
       }
       if (tokenStream.IsPastEnd)
          pToken=null;
       return pToken;
    }


   

    /* NextValidStateNonWhiteSpaceTokenNR
       No Reset of the 'lookup cache'
    */

     private Token NextValidStateNonWhiteSpaceTokenNR(TokenStream tokenStream)
    {
	   // Unlike NextValidStateNonWhiteSpaceToken it leaves m_currentPrefixNode alone, so the
	   // prefix picked for the coming identifier survives; ConsumeSingle still empties the
	   // look-ahead cache.
	   Token pToken=tokenStream.Peek();
       while ( !tokenStream.IsPastEnd && (IsGeneralDefaultToken(pToken) || IsInvalidState(pToken)))
       {
          this.ConsumeSingle(tokenStream);
          pToken=tokenStream.Peek();
       }
       if (tokenStream.IsPastEnd)
          pToken=null;
       return pToken;
    }

    /* Look_ahead version
            
    */
    
    
    
     private Token _la_NextValidStateNonWhiteSpaceTokenNR(TokenStream tokenStream)
     {
	   // Reads with tokenStream.Read instead of ConsumeSingle, so LookAhead can skip tokens while
	   // filling the cache without emptying it.
	   Token pToken=tokenStream.Peek();
       while ( !tokenStream.IsPastEnd && (IsGeneralDefaultToken(pToken) || IsInvalidState(pToken)))
       {
          tokenStream.Read();
          pToken=tokenStream.Peek();
       }
       if (tokenStream.IsPastEnd)
          pToken=null;
       return pToken;
    }

     /* 
     * 
     *   nonterminals
      
     */

     public bool MatchStatement(TokenStream tokenStream)
     {
         // Skips leading ignorable tokens and clears the prefix, so each statement starts its
         // lookups from the accessor tables.
         this.NextValidStateNonWhiteSpaceToken(tokenStream);
  
         // Property and option statements must be tried before MatchKeyWord. Their leading token
         // IDs are keyword candidates and would otherwise be consumed as plain keywords.
         if (this.MatchPropertyStatement(tokenStream))
             return true;

       if (this.MatchOptionStatement(tokenStream))
           return true;
 
       if (this.MatchKeyWord(tokenStream))
             return true;

       if(this.MatchExpression(tokenStream))
             return true;

         // Reached when no form matched, including at the end of the stream, where LookAhead
         // returns -1.
         return false;
     }

     /// <summary>
     /// Works by exclusion: every ID not listed, including any new ID added to BravozaTokenIds,
     /// counts as a possible keyword.
     /// </summary>
     private  bool IsKeywordToken(int ID)
     {
         switch(ID)
         {
             case BravozaTokenIds.DefaultToken:
             case BravozaTokenIds.OperatorToken:
             case BravozaTokenIds.CommaToken:
             case BravozaTokenIds.SemiColonToken:
             case BravozaTokenIds.FunctionToken:
             case BravozaTokenIds.DotToken:
             case BravozaTokenIds.DoubleColonToken:
             case BravozaTokenIds.ColonToken:

             case BravozaTokenIds.BracketStartToken:
             case BravozaTokenIds.BracketEndToken:

             case BravozaTokenIds.UnitStartToken:
             case BravozaTokenIds.UnitDefaultToken:
             case BravozaTokenIds.UnitExpressionStartToken:
             case BravozaTokenIds.UnitExpressionEndToken:
             case BravozaTokenIds.UnitEndToken:

             case BravozaTokenIds.IdentifierStartToken:
             case BravozaTokenIds.IdentifierToken:
             case BravozaTokenIds.IdentifierEndToken:

             case BravozaTokenIds.CommentStartToken:
             case BravozaTokenIds.CommentDefaultToken:
             case BravozaTokenIds.CommentURLToken:
             case BravozaTokenIds.CommentEndToken:
             case BravozaTokenIds.MultiLineCommentStartToken:
             case BravozaTokenIds.MultiLineCommentDefaultToken:
             case BravozaTokenIds.MultiLineCommentEndToken:

             case BravozaTokenIds.DataStartToken:

             case BravozaTokenIds.OpenParenthesisToken:
             case BravozaTokenIds.CloseParenthesisToken:
             case BravozaTokenIds.OpenSquareBraceToken:
             case BravozaTokenIds.CloseSquareBraceToken:

             case BravozaTokenIds.LabelDoubleColonToken:
             case BravozaTokenIds.CommentDoubleColonToken:
             case BravozaTokenIds.CommentWordToken:
                  return false;
             default:
                  return true;
          }
     }

     /// <summary>
     /// Consumes and styles the token only when the system table knows its text; otherwise it
     /// leaves the stream where it was, unlike MatchKeyWord.
     /// </summary>
     private bool HandleKeywordToken(TokenStream tokenStream)
     {
        Token pToken=tokenStream.Peek();
        if(pToken!=null && IsKeywordToken(pToken.ID))
        {   
            string text=tokenStream.Document.GetTokenText(pToken);
            Member keywordInfo=null;
            //check if we find it systems table
            if(m_prefixRootSystem.lookupToken(text, true, ref keywordInfo))
            {
                pToken.SemanticParseData=keywordInfo;
                pToken.CustomHighlightingStyle=keywordInfo.m_HighlightStyle;
                
                this.ConsumeSingle(tokenStream);
                return true;
            }
        }
        return false;

     }
    /// <summary>
    /// On a comma, consumes it and skips to the next valid token, clearing the prefix. At the end
    /// of the stream or on any other token it returns false without moving.
    /// </summary>
    private bool ConsumeComma(TokenStream tokenStream)
    {
        if(tokenStream.IsPastEnd)
            return false;

        if(tokenStream.Peek().ID == BravozaTokenIds.CommaToken)
        {
            this.ConsumeSingle(tokenStream);
            this.NextValidStateNonWhiteSpaceToken(tokenStream);
            return true;
        }
        return false; //we couldn't
    }

    /// <summary>
    /// Consumes raw tokens, not only valid ones, up to but not including tokenStop; at the end of
    /// the stream it simply stops.
    /// </summary>
    private void ConsumeTo(TokenStream tokenStream, int tokenStop)
    {
        Token pToken=tokenStream.Peek();
        while(!tokenStream.IsPastEnd && pToken.ID!=tokenStop)
        {
            ConsumeSingle(tokenStream);
            pToken=tokenStream.Peek();
        }

    }

  /// <summary>
  /// Gathers the text of the tokens before tokenStop, then restores the position so the caller can
  /// still consume them. Example: tokens ab and cd followed by the stop token give the text abcd
  /// and the EndOffset of cd. If the stop token comes first, the text is empty and 0 is returned.
  /// </summary>
  private int ConstructTo(TokenStream tokenStream, int tokenStop, ref string  strCompleteText)
    {
        Token pToken=tokenStream.Peek();
        strCompleteText="";
        int savedPos = tokenStream.Position;
        int nEndOffset=0;
        while(!tokenStream.IsPastEnd && pToken.ID!=tokenStop)
        {
            strCompleteText+=tokenStream.Document.GetTokenText(pToken);
            nEndOffset=pToken.EndOffset;
            ConsumeSingle(tokenStream);
            pToken=tokenStream.Peek();
        }
        tokenStream.Position=savedPos;
        return nEndOffset;
    }

  /// <summary>
  /// Works like ConsumeTo but gives each consumed token the style; the stop token keeps its own
  /// style.
  /// </summary>
  private void ApplyAndConsumeTo(TokenStream tokenStream, int tokenStop, HighlightingStyle hlStyle)
  {
        Token pToken=tokenStream.Peek();
        
        while(!tokenStream.IsPastEnd && pToken.ID!=tokenStop)
        {
            pToken.CustomHighlightingStyle=hlStyle;
       
            ConsumeSingle(tokenStream);
            pToken=tokenStream.Peek();
        }
  }




    /* TUPLE
       '[ E1,E2,... ]'
       :=
       '['  {(litag+Lit|E)+','}*  ']'
       ,lit=E
    */
    
    private bool MatchTuple(TokenStream tokenStream)
    {
      // Matches '[' and then any mix of expressions and commas up to ']'; each comma clears the
      // prefix so every element starts a fresh lookup. If an element matches nothing, the method
      // returns true and leaves the rest unconsumed. At the end of the stream, LookAhead yields
      // -1, which takes that path and ends the loop.
      int nTokenID = LookAhead(tokenStream, 0);
      if (nTokenID!=BravozaTokenIds.BracketStartToken)  //[
        return false;
      MatchAny(tokenStream);

      nTokenID = LookAhead(tokenStream, 0);
      this.m_currentPrefixNode=null;
        //zero or more
      while (true)
      {
            switch (nTokenID)
            {   
                case BravozaTokenIds.BracketEndToken:  //']'
                    {
                        MatchAny(tokenStream);
                        return true;
                    }

                case BravozaTokenIds.CommaToken:
                    {
                        MatchAny(tokenStream);
                        nTokenID=LookAhead(tokenStream, 0);
                        this.m_currentPrefixNode=null;
                        break;
                    }
                default:
                    {
                        if (!MatchExpression(tokenStream))
                            return true;
                        nTokenID=LookAhead(tokenStream, 0);
                        break;
                    }
            }
        }
    }


     /* LOOK AHEAD Cache Controls
      * 
      */
     private int LookAhead(TokenStream tokenStream, int nDistance)
     {
         // Returns the ID of the valid token nDistance places ahead, where 0 is the next one, or
         // -1 past the end. When the cache holds too few entries it is rebuilt from scratch: each
         // step skips ignorable tokens, records an ID and reads past that token, then the position
         // is restored.
         if(nDistance>=m_nMaxCache)
             throw new InvalidOperationException("too large lookahead");
         if  (m_nActiveCache < nDistance) 
         {
             int iSavePos=tokenStream.Position;
             m_nActiveCache=-1;
             do
             {
               // The first step reads nothing, because entry 0 is the token at the current
               // position.
               if (this.m_nActiveCache != -1)
                      tokenStream.Read();  //the actually 'consume' the tokens peeked below

               Token pToken = _la_NextValidStateNonWhiteSpaceTokenNR(tokenStream);
               ++this.m_nActiveCache;
               if (pToken == null)
               {
                       m_arrayLookAheadCache[this.m_nActiveCache] = new LookAheadItem();
                       m_arrayLookAheadCache[this.m_nActiveCache].ID = -1;
               }
               else
               {
                       m_arrayLookAheadCache[this.m_nActiveCache] = new LookAheadItem();
                       m_arrayLookAheadCache[this.m_nActiveCache].ID = pToken.ID;
               }
             }while (this.m_nActiveCache < nDistance);

                // Example: for distance 1 on an empty cache, entry 0 is recorded, the stream reads
                // past it and any skippable tokens, entry 1 is recorded, and the position returns
                // here, so look-ahead never moves the stream.
                tokenStream.Position=iSavePos;
         }

         return m_arrayLookAheadCache[nDistance].ID;
     }

    /// <summary>
    /// Every consuming read goes through here and empties the cache, since the cached IDs are
    /// relative to the old position.
    /// </summary>
    public Token ConsumeSingle(TokenStream tokenStream)
    {
        this.m_nActiveCache=-1;
        return tokenStream.Read();
    }

	 /* TERMINAL 
	    ANY

	 */

     private void MatchAny(TokenStream tokenStream)
	 {
		 // Skips ignorable tokens without clearing the prefix, then consumes one; callers use it
		 // after LookAhead has shown which token comes next.
		 this.NextValidStateNonWhiteSpaceTokenNR(tokenStream);
		 this.ConsumeSingle(tokenStream);
	 }


    	 /* TERMINAL 
    	    a.	ARGUMENTNAME
    	 */

	 private int MatchArgumentName(TokenStream tokenStream)
	 {

		 // Resolves the name in the table of the innermost argument owner and returns that
		 // member's argument number; an unresolved name yields the unknown member's number.
		 // MatchArguments pushes an owner before any call here.
		 Token pToken=this.NextValidStateNonWhiteSpaceTokenNR(tokenStream);
		 pToken = this.ConsumeSingle(tokenStream);
         string text=tokenStream.Document.GetTokenText(pToken);

         Member memberInfo=DetTypeAndStyle(pToken, text, this.m_ArgOperator.Peek.m_MemberTable, TokenHint.ARGUMENT);
		 return memberInfo.m_ArgNo;
	 }

         private bool IsInvalidExpressionToken(int tokenID)
         {
             return (tokenID == BravozaTokenIds.SemiColonToken);

         }

	 private   void MatchArgumentLiteralLabel(TokenStream tokenStream, int matchArgNo)
	 {

         string labelText = "";
		 // Consumes the label start token, so pTokenBegin is the first token inside the label.
		 MatchAny(tokenStream);
         Token pTokenBegin=tokenStream.Peek();
         //before we manipulate, let us take a peek at the value we found


         int nEnd=ConstructTo(tokenStream, BravozaTokenIds.LabelEndToken, ref labelText);
                    
         if (!(this.m_ArgOperator.Empty))
         {
             //caret is at the label text
             if (pTokenBegin.StartOffset <= m_currentCaretOffset && m_currentCaretOffset <= nEnd + 1)
             {
                 // While the caret is inside or just after the label, its tokens are consumed
                 // without any new style.
                 this.ConsumeTo(tokenStream, BravozaTokenIds.LabelEndToken);
             }
             else
             {
                 // The owner member picks the style from the argument number and the literal text;
                 // after a 'name:' the number comes from MatchArgumentName.
                 HighlightingStyle hlStyle = this.m_ArgOperator.Peek.GetHighlightStyleLiteralElementOnArgument(matchArgNo, labelText);
                 this.ApplyAndConsumeTo(tokenStream, BravozaTokenIds.LabelEndToken, hlStyle);
             }
         }
         else
         {
             ConsumeTo(tokenStream, BravozaTokenIds.LabelEndToken);
         }

		 // Consumes the label end token.
		 MatchAny(tokenStream);
	 }



	 /* TERMINAL 
	    LITERAL
	 */

	  private bool MatchLiteral(TokenStream tokenStream)
	  {
        // Labels and strings are consumed whole, raw inner tokens included, up to and including
        // their end token; a number or a LabelWordToken is a single token.
        switch(LookAhead(tokenStream, 0))
        {
        case BravozaTokenIds.LabelStartToken:
            {
                MatchAny(tokenStream);
                ConsumeTo(tokenStream, BravozaTokenIds.LabelEndToken);
                ConsumeSingle(tokenStream); //'label_end_token'
                return true;
            }
        case BravozaTokenIds.LabelWordToken:
            {
                MatchAny(tokenStream);
                return true;
            }
        case BravozaTokenIds.StringStartToken:
            {
                MatchAny(tokenStream);
                ConsumeTo(tokenStream, BravozaTokenIds.StringEndToken);
                ConsumeSingle(tokenStream);
                return true;
            }
        case BravozaTokenIds.NumberToken:
            {
                MatchAny(tokenStream);
                return true;
            }
        default:
            return false;
        }
	  }

	  /* TERMINAL
	     OPERATOR
	  
	  */

	   private bool MatchOperator(TokenStream tokenStream)
	  {
        if(LookAhead(tokenStream, 0)==BravozaTokenIds.OperatorToken)
        {
			MatchAny(tokenStream);
			return true;
		}
        return false;
	  }

	     /* MatchKeyWord
		Retrieves the information on the keyword we have found.

		Keywords found will be highlighted in the keyword color associated 
		wit them in the colorizer.
		*/

    private bool MatchKeyWord(TokenStream tokenStream)
    {
        // Styles the token only if the system table knows its text, but consumes it either way, so
        // any keyword-candidate token counts as matched.
        int nTokenID=LookAhead(tokenStream, 0);
        if(nTokenID == -1 || !IsKeywordToken(nTokenID)) 
            return false;

        
        Token pToken=tokenStream.Peek();
        string text=tokenStream.Document.GetTokenText(pToken);
        Member keywordInfo=null;
       
        if(m_prefixRootSystem.lookupToken(text, true, ref keywordInfo))
        {
           pToken.SemanticParseData=keywordInfo;
           pToken.CustomHighlightingStyle=keywordInfo.m_HighlightStyle;
        }
        // NOTE: consume regardt
        this.ConsumeSingle(tokenStream);
         return true;
    }

   
    private bool MatchUnitExpression(TokenStream tokenStream)
    {
        // After a unit start or unit-expression start token, matches expressions until either unit
        // end token. The prefix is cleared first, and names inside in unit state get the UNIT hint
        // from MatchIdentifier. An element that matches nothing ends the match as true without
        // consuming the end token.
        int nTokenID=LookAhead(tokenStream, 0);
      //Speciale case !!! 'a|b'
        switch (nTokenID)
        {
            case BravozaTokenIds.UnitExpressionStartToken:
            case BravozaTokenIds.UnitStartToken:
                MatchAny(tokenStream);

                nTokenID=LookAhead(tokenStream, 0);
                m_currentPrefixNode=null;
                //zero or more
                while(true)
                {
                    switch (nTokenID)
                    {   
                        case BravozaTokenIds.UnitEndToken: 
                        case BravozaTokenIds.UnitExpressionEndToken:
                            MatchAny(tokenStream);
                            return true;
                        default:
                            if (!MatchExpression(tokenStream))
                                return true;
                            nTokenID=LookAhead(tokenStream, 0);
                            break;
                    }
                }
             default:
                return false;
        }

    }
     /* MatchIfThenElseExpression(TokenStream tokenStream)
	  */
	  private bool MatchIfThenElseExpression(TokenStream tokenStream)
	  {
		// The tokens between an if start and its end-if are matched as a run of expressions, so
		// nested if blocks recurse through MatchExpression. A token no expression accepts ends the
		// match early, and it still reports success.
		int nTokenID=LookAhead(tokenStream, 0);
        if(nTokenID!=BravozaTokenIds.IfStartToken)
        {
            return false;
		}
		MatchAny(tokenStream);

        nTokenID=LookAhead(tokenStream, 0);
        //zero or more
        while(true)
        {
            switch (nTokenID)
            {   
                case BravozaTokenIds.EndIfStartToken: 
                    {
                        MatchAny(tokenStream);
                        return true;
                    }
		   default: 
               {
                    if (!MatchExpression(tokenStream))
                        return true;
                    nTokenID=LookAhead(tokenStream, 0);
                    break;
                }
            }
        }
	  }



	     /* MatchExpression(TokenStream tokenStream)

		  nonterminal
		  LITERAL
		  OPERATOR
		  REFERENCE
		  TUPLE
		  IFTHENELSEXPRESSION
		  UNITEXPRESSION
	   */

        private bool MatchExpression(TokenStream tokenStream)
        {
            // Takes one alternative per pass until none applies, so a run such as a + 1 becomes
            // one expression; returns true when at least one pass matched. Each alternative checks
            // its first token by look-ahead before consuming, so a failed pass consumes nothing.
            bool bMatched=false;


            while(true)
            {
                if (this.MatchLiteral(tokenStream))
                {
                    bMatched=true;
                }
                 else
                 if (this.MatchOperator(tokenStream))
                 {
                     bMatched=true;
                 }
                  else 
                  if (this.MatchReference(tokenStream))
                  {
                      bMatched=true;
                  }
                   else
                   if (this.MatchTuple(tokenStream))
                   {
                       bMatched=true;
                   }
                    else
                    if (this.MatchIfThenElseExpression(tokenStream))
                    {
                        bMatched=true;
                    }
                     else
                     if (this.MatchUnitExpression(tokenStream))
                     {
                         bMatched=true;
                     }
                      else
                       break; //nothing found, last loop
            }
        return bMatched;
        }

	  /* MatchArguments(TokenStream tokenStream)

		 nonterminal 

		 (ARGUMENTNAMESTART+ARGUMENTNAME+ARGUMENTSEP)* EXPRESSION 

		 terminals
		 ARGUMENTSTART
		 ARGUMENTNAME
		 ARGUMENTNAMESTART
		 ARGUMENTSEP
		*/

        private void MatchArguments(TokenStream tokenStream)
        {
            // Pushes the member named before '[' as owner of this list. argNo counts positions
            // from 0 and grows by one per comma; matchArgNo is the number that label literals are
            // styled for. Example: in f[x, y], x has position 0 and y position 1, while f[mode:
            // ...] uses the number looked up for mode.
            this.m_ArgOperator.Push(this.m_currentScope);
            int argNo=0;
            int matchArgNo=argNo;
            // Argument expressions are resolved from the accessor tables, not inside the owner's
            // table.
            this.m_currentPrefixNode=null;
            int nTokenID;
            while(true)
            {
                //the magic
                nTokenID=LookAhead(tokenStream, 0);
           
                //namedArg
                if(IsIdentifierComponentToken(nTokenID) && LookAhead(tokenStream,1)==BravozaTokenIds.ColonToken)
                {
                     // Reached only when a name is followed by ':', which two-token look-ahead
                     // tells apart from an expression starting with a name; the MatchAny after it
                     // consumes the ':'.
                     matchArgNo=MatchArgumentName(tokenStream);
                     this.MatchAny(tokenStream);
                }
                else
                if (nTokenID==BravozaTokenIds.CommaToken)  //','
                {
                    this.MatchAny(tokenStream);
                    ++argNo; //start off with zero!
                    matchArgNo=argNo;
                    this.m_currentPrefixNode=null;
                }else
                if (nTokenID==BravozaTokenIds.LabelStartToken) //'&'
                {
                   this.MatchArgumentLiteralLabel(tokenStream, matchArgNo);
                }
                else
                if (nTokenID==BravozaTokenIds.BracketEndToken || !this.MatchExpression(tokenStream))
                     break;              
            }
            // Popping restores the outer owner. Setting the prefix to this owner's table lets a
            // following '.' member be looked up there; an unresolved owner gives null, which means
            // all accessor tables.
            IMemberTable table=this.m_ArgOperator.Pop().m_MemberTable;
            m_currentPrefixNode=table;
        }
	 
      /* MatchIdentifier(TokenStream tokenStream)
	     */

	  private void MatchIdentifier(TokenStream tokenStream)
	  {
            // Tokens in unit state get the UNIT hint, so unit lookups are tried first. The found
            // member becomes the scope, and its table becomes the prefix for the next name, so in
            // a::b the name b is looked up in a's table.
            Token pToken=this.NextValidStateNonWhiteSpaceTokenNR(tokenStream);
            pToken = this.ConsumeSingle(tokenStream);
            
            int nHint=TokenHint.NONE;
            if(pToken.LexicalState.ID == BravozaStateIds.UnitState)
                nHint=TokenHint.UNIT;

            m_currentScope=DetTypeAndStyle(pToken, tokenStream.Document.GetTokenText(pToken), this.m_currentPrefixNode, nHint); 
            m_currentPrefixNode=m_currentScope.m_MemberTable;

      }

      /* MatchIdentifier(TokenStream tokenStream, int nHint)
	     */
	  private void MatchIdentifier(TokenStream tokenStream, int nHint)
	  {
            // Works like the other overload but takes the caller's hint, for example PROPERTY
            // after a '.' in a property statement or OPTION inside option names.
            Token pToken=this.NextValidStateNonWhiteSpaceTokenNR(tokenStream);
            pToken = this.ConsumeSingle(tokenStream);
            
            m_currentScope=DetTypeAndStyle(pToken, tokenStream.Document.GetTokenText(pToken), this.m_currentPrefixNode, nHint); 
            m_currentPrefixNode=m_currentScope.m_MemberTable;

      }


	  /* MatchReference(TokenStream tokenStream)
		 
		 nonterminal
		 ('::')? 
		 IDENTIFIER +('::' Identifier)* +('.' Identifer)*  
		 +('['+REFERENCE+']')* 
		 + ('('+ARGUMENT + (SEP + argument) + ')')?
	  */

	  private bool MatchReference(TokenStream tokenStream)
	  {
		// A leading '::' counts only when a name follows it, and then limits the first lookup to
		// the combined user and system root; without it the first name is searched across all
		// accessor tables.
		int nTokenID=LookAhead(tokenStream, 0);

		  //'::' prefix handled as first identifier
		if(nTokenID==BravozaTokenIds.DoubleColonToken && IsIdentifierComponentToken(LookAhead(tokenStream, 1)))
		{
			MatchAny(tokenStream);
            m_currentPrefixNode=m_prefixRoot;
			MatchIdentifier(tokenStream);
		}else
		 if(IsIdentifierComponentToken(nTokenID))
		 {
            m_currentPrefixNode=null;
			MatchIdentifier(tokenStream);
		 }
		 else 
			return false; 

		nTokenID=LookAhead(tokenStream, 0); 
        //'::' connected identifiers
        while(nTokenID==BravozaTokenIds.DoubleColonToken && IsIdentifierComponentToken(LookAhead(tokenStream, 1)))
        {
            MatchAny(tokenStream);
            MatchIdentifier(tokenStream);
            nTokenID=LookAhead(tokenStream, 0);
        }
        //zero or more
        while(true)
        {
            switch (nTokenID)
            {   
                case BravozaTokenIds.BracketStartToken:  
                    {
                        // An argument list after the reference; ']' is consumed only if
                        // MatchArguments stopped right at it.
                        MatchAny(tokenStream);
                        MatchArguments(tokenStream);
                        nTokenID=LookAhead(tokenStream, 0); 
                        if(nTokenID==BravozaTokenIds.BracketEndToken)  //'[' brackets close]
                        {
                            MatchAny(tokenStream);
                            nTokenID=LookAhead(tokenStream, 0);
                        }
                        break;
                    }
                case BravozaTokenIds.DotToken:
                    {
                        // A '.' not followed by a name is left for the caller, ending the
                        // reference.
                        if (!IsIdentifierComponentToken(LookAhead(tokenStream, 1)))
                            return true;       //that is all the '.' connected identifiers consumed, then essential all
                        MatchAny(tokenStream);
                        MatchIdentifier(tokenStream);
                        nTokenID=LookAhead(tokenStream, 0); 
                        break;
                    }
                default:
                    {
                        return true;
                    }
            }
        }
	}





	//
	//func. returns the token following the skipped label start or end token
	private Token SkipLabelStartEndToken(TokenStream pStream)
	{
		//if we search forward we let other nonterminals consume
		//token of id BravozaTokenIds.LabelStartToken but if this 
		//token is at the caret we will NOT encounter it in the 
		//parsing process
		if(pStream.Peek().ID==BravozaTokenIds.LabelStartToken)
			ConsumeSingle(pStream); //it can be encountered in the parsing process
		else
		//if we search backward we let the nonterminals consume
		//tokens of type BravozaTokenIds.LabelEndToken but if this 
		//type is at the caret we will not encounter it in the 
		//parsing process
		if(pStream.Peek().ID==BravozaTokenIds.LabelEndToken)
			ConsumeSingle(pStream); //it can be encountered in the parsing process
		
		// Returns the token after at most one label start or end token, which is skipped only when
		// it is the current token.
		return pStream.Peek();
	}


	  /// <summary>
	  /// Tokens that may follow a '.' inside an option name.
	  /// </summary>
	  private bool PossibleOptionNamePart(int ID)
	  {
	  switch (ID)
            {   
                case BravozaTokenIds.LabelDefaultToken:
                case BravozaTokenIds.LabelWordToken:
                case BravozaTokenIds.IdentifierToken:
                    return true;
                default:
                    return false;
            }
	  }



      /* MatchPropertyIdentifier(TokenStream tokenStream)
	     */
	  private bool MatchPropertyIdentifier(TokenStream tokenStream)
	  {
		// Mirrors the start of MatchReference but accepts only IdentifierToken, not FunctionToken.
		// It allows at most one '.' part, looked up as a property in the preceding member's table;
		// with no such table the property stays unknown.
		int nTokenID=LookAhead(tokenStream, 0);


		  //'::' prefix handled as first identifier
		if(nTokenID==BravozaTokenIds.DoubleColonToken && LookAhead(tokenStream, 1)==BravozaTokenIds.IdentifierToken)
		{
			MatchAny(tokenStream);
            m_currentPrefixNode=m_prefixRoot;
			MatchIdentifier(tokenStream);
		}else
		 if(LookAhead(tokenStream, 0)==BravozaTokenIds.IdentifierToken)
		 {
			m_currentPrefixNode=null;
			MatchIdentifier(tokenStream);
		 }
		 else 
			return false; 

		nTokenID=LookAhead(tokenStream, 0); 
                
        //'::' connected identifiers
        while(nTokenID==BravozaTokenIds.DoubleColonToken && LookAhead(tokenStream, 1)==BravozaTokenIds.IdentifierToken)
        {
            MatchAny(tokenStream);
            MatchIdentifier(tokenStream);
            nTokenID=LookAhead(tokenStream, 0); 
        }

        //optional '.' property
        if(nTokenID==BravozaTokenIds.DotToken && LookAhead(tokenStream, 1)==BravozaTokenIds.IdentifierToken)
        {
            MatchAny(tokenStream);
            MatchIdentifier(tokenStream, TokenHint.PROPERTY);
        }
        return true;
	}



    /* MatchPropertyStatement(TokenStream tokenStream)

       nonterminal
        	  ::=
       PROPERTY + EXPRESSION+ (',' + PROPERTY + EXPRESSION)*

       terminals
	       ARGUMENTSEP
	       NEGATIVE
	       PROPERTY
	       POSITIVE
    */

        private bool MatchPropertyStatement(TokenStream tokenStream)
        {
            // After the property keyword, alternates names, expressions and commas until ';', and
            // each comma clears the prefix. When neither a name nor an expression matches, it
            // returns true and leaves that token for the next statement.
            int nTokenID=LookAhead(tokenStream, 0);

            if(nTokenID!=BravozaTokenIds.PropertyToken)
                return false;
            //fail greceful, fail fast is the idea here

            MatchAny(tokenStream); //consume PROPERTY

            //loop
            nTokenID=LookAhead(tokenStream, 0);
            while(true)
            {
                switch (nTokenID)
                {   
                    case BravozaTokenIds.CommaToken:
                        {
                            MatchAny(tokenStream);
                            nTokenID=LookAhead(tokenStream, 0);
                            this.m_currentPrefixNode=null;
                            break;
                        }
                    case BravozaTokenIds.SemiColonToken:
                        {
                            MatchAny(tokenStream);
                            return true;
                        }
                    default:
                        {
                            if (MatchPropertyIdentifier(tokenStream))
                                nTokenID=LookAhead(tokenStream, 0);
                            else
                            {   
                                if (!MatchExpression(tokenStream))
                                    return true;
                                nTokenID=LookAhead(tokenStream, 0);
                            }
                            break;
                        }
                    
                } //switch
            }
        }

       /* MatchOptionName(TokenStream tokenStream)
	         
	             nonterminal 
	 
	         (LABEL|IDENTIFIER) ( '.' (LABEL|IDENTIFIER))*

         */

        private void MatchOptionName(TokenStream tokenStream)
        {
            // The caller's prefix is saved and restored so option lookups do not carry over into
            // what follows. Each dotted part is looked up in the table of the part before it; when
            // that is null, DetermineMember falls back to the option table.
            IMemberTable pSaveNode=this.m_currentPrefixNode;
            this.m_currentPrefixNode=this.m_prefixOption;
            this.MatchIdentifier(tokenStream, TokenHint.OPTION); 
           // while ('.' Option_Part)*
            while(this.LookAhead(tokenStream, 0)==BravozaTokenIds.DotToken && this.PossibleOptionNamePart(this.LookAhead(tokenStream, 1)))
            {
                this.MatchAny(tokenStream);
                this.MatchIdentifier(tokenStream, TokenHint.OPTION);
            }

            this.m_currentPrefixNode=pSaveNode;
        }
  /* MatchOptionStatement(TokenStream tokenStream)
	

     nonterminal 
	'option ' + (Option_Part('.'Option_Part)*)+[('+'|'-')]+ ('='Expression)+ (',' Option_Part...)+
	
     terminals 
	 OPTION
     NEGATIVE
	 POSITIVE
	 ASSIGN
     */

        private bool MatchOptionStatement(TokenStream tokenStream)
        {
            // After the option keyword, loops over option names, commas and value expressions
            // until ';', treating a LabelWordToken as a name.
            int nTokenID=LookAhead(tokenStream, 0);
            if(nTokenID!=BravozaTokenIds.OptionToken)
                return false;
            MatchAny(tokenStream); 

            nTokenID=LookAhead(tokenStream, 0);
            
            //zero or more
            while(true)
            {
                switch (nTokenID)
                {   
                    case BravozaTokenIds.LabelDefaultToken:
                    case BravozaTokenIds.IdentifierToken:
                    case BravozaTokenIds.LabelWordToken: //is a LabelStartToken in disguise
                        {
                            this.MatchOptionName(tokenStream);
                            nTokenID=this.LookAhead(tokenStream, 0);
                            break;
                        }
                    case BravozaTokenIds.CommaToken:
                        {
                            MatchAny(tokenStream);
                            nTokenID=LookAhead(tokenStream, 0);
                            this.m_currentPrefixNode=null;
                            break;
                        }
                    case BravozaTokenIds.SemiColonToken:
                        {
                            MatchAny(tokenStream);
                            return true;
                        }
                    default:
                        {
                            if (MatchExpression(tokenStream))
                                nTokenID=LookAhead(tokenStream, 0);
                            else
                                return true; //we are in error but we assume that we can match more statements down
                                             //this improves performance on erroneous input, it will stay erroneous throughout
                            break;
                        }
                }
            }
        }

    }//class
}
