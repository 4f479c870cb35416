/*
 * Turns the movetext of one PGN game into a tree of MoveNode objects and checks every move by
 * playing it on an Engine set up from a FEN string. advance is a one-token lookahead tokenizer
 * that leaves the current token in tt, pos and len. The recursive methods parseMoveList,
 * parseOneMove and parseVariant consume that token and keep the engine just before the next move
 * to read, because san2Move resolves SAN against the current position. The static parse is the
 * entry point: on failure it returns a null tree and clears its out flag.
 */
using System;

using brivalio.db;
using brivalio.engine;

namespace brivalio.pgn {
	/// <summary>
	/// Thrown when a move is expected but another token is found, or when a move is illegal in the
	/// current position; parse catches it.
	/// </summary>
	internal class ParseException: Exception {
		public ParseException() {
		}
	}
	internal class MLParser {
		enum TokenType {
			End = 0,
			Number,
			Dot,
			Comment,
			SanString,
			VariantStart,
			VariantEnd
		}
		
		Engine eng;
		
		private bool fError;
		private MoveNode root;
		private string gameStr = null;
		
		private int pos, len;
		private TokenType tt;
		
		private int getIntToken() {
			return Convert.ToInt32(gameStr.Substring(pos, len));
		}
		private string StringToken { get {
			return gameStr.Substring(pos, len);
		}}
		/// <summary>
		/// Steps past the current token, skipping whitespace and any '$' annotation words, then
		/// classifies the next token. On '*' or a result such as "1-0", tt becomes End and pos and
		/// len keep the old token.
		/// </summary>
		private void advance() {
			int str_pos = pos + len;
			while (char.IsWhiteSpace(gameStr[str_pos]))
				str_pos++;
			while (gameStr[str_pos] == '$') {
				while (char.IsWhiteSpace(gameStr[str_pos]) == false)
					str_pos++;
				while (char.IsWhiteSpace(gameStr[str_pos]))
					str_pos++;
			}
			
			tt = TokenType.End;
			switch(gameStr[str_pos]) {
			case '.':
				tt = TokenType.Dot;
				break;
			case '(':
				tt = TokenType.VariantStart;
				break;
			case ')':
				tt = TokenType.VariantEnd;
				break;
			case '*':
				return;
			}
			
			if (tt != TokenType.End) {
				pos = str_pos;
				len = 1;
				return;
			}
			
			int i = 0;
			if (char.IsNumber(gameStr, str_pos)) {
				if (gameStr.IndexOf("1-0", str_pos, 3) >= 0
					|| gameStr.IndexOf("0-1", str_pos, 3) >= 0
					|| gameStr.IndexOf("1/2-1/2", str_pos, 7) >= 0) {
					tt = TokenType.End;
					return;
				}

				// For example "12." gives a Number token "12" and leaves the dot as the next
				// token.
				while (char.IsNumber(gameStr, str_pos + i))
					i++;
				
				tt = TokenType.Number;
				pos = str_pos;
				len = i;
				return;
			}
			if (gameStr[str_pos] == '{') {
				while (gameStr[str_pos + i] != '}')
					i++;
				tt = TokenType.Comment;
				pos = str_pos;
				// The comment token includes both braces.
				len = i + 1;
				return;
			}
			// Move or error
			while (char.IsWhiteSpace(gameStr[str_pos + i]) == false && gameStr[str_pos + i] != ')')
				i++;
			tt = TokenType.SanString;
			pos = str_pos;
			len = i;
		}
		
		// Return head of this list
		private MoveNode parseSan(int plyIdx) {
			string san = StringToken;
			MoveNode nmt = new MoveNode();
			nmt.PlyIndex = plyIdx;
			FromTo ft = eng.san2Move(san);
			if (eng.checkAndMakeMove(ft) == false)
				throw new ParseException();
			nmt.Move = ft;
			nmt.SanString = san;
			advance();
			return nmt;
		}
		
		private MoveNode parseOneMove(int plyIdx) {
			MoveNode ret = null;
			if (tt == TokenType.SanString) {
				ret = parseSan(plyIdx);
				if (tt == TokenType.Comment) {
					ret.Comment = StringToken;
					advance();
				}
				return ret;
			}			
			throw new ParseException();
		}
		private bool checkEnd() {
			if (tt == TokenType.End)
				return true;
			return false;
		}
		
		// Return new end
		private MoveNode linkMove(MoveNode head, MoveNode next) {
			if (next == null)
				return head;
			if (head == null) {
				head = next;
				return head;
			}
			head.NextPV = next;
			next.Prev = head;
			return next;
		}
		
		/// <summary>
		/// Parses a parenthesised alternative to head, the last move read. It rewinds the engine by
		/// replaying all but the last entry of head.getMoveList(relPly) from fenString, then parses
		/// the variant after head.Prev. Afterwards it replays the full list so the main line
		/// continues after head.
		/// </summary>
		private void parseVariant(MoveNode head, int relPly) {
			advance();
			
			eng.init(fenString);
			MoveNode[] ars = head.getMoveList(relPly);
			for (int i = 0; i < ars.Length - 1; i++)
				if (eng.checkAndMakeMove(ars[i].Move) == false)
					throw new ParseException();
			MoveNode mn = parseMoveList(head.Prev, relPly - 1);
			advance();
			
			eng.init(fenString);
			for (int i = 0; i < ars.Length; i++)
				if (eng.checkAndMakeMove(ars[i].Move) == false)
					throw new ParseException();
			
			// Parsing the variant linked its first move as head.Prev's NextPV, so this restores
			// head as the main continuation.
			linkMove(head.Prev, head);
			
			head.addVariant(mn);
		}
		
		/// <summary>
		/// Reads moves until End or ')', appends each one after head and returns the first new
		/// node. Comments placed before a move are dropped; ')' is left for parseVariant to
		/// consume.
		/// </summary>
		private MoveNode parseMoveList(MoveNode head, int relPly) {
			MoveNode mlHead = null;
			int linearPly = 0;
			do {
				if (tt == TokenType.Comment)
					advance();
				if (tt == TokenType.End || tt == TokenType.VariantEnd)
					break;
				if (tt == TokenType.VariantStart) {
					parseVariant(head, relPly);
					continue;
				}
				
				if (tt == TokenType.Number) {
					// The ply index comes from the move number. "12. Nf3" gives (12-1)*2 = 22, and
					// "12... Nf6" gives 23 because the second advance lands on another dot. A move
					// without a number takes the previous index plus one.
					linearPly = (getIntToken() - 1) * 2;
					advance();
					advance();
					if (tt == TokenType.Dot) {
						linearPly++;
						while (tt == TokenType.Dot)
							advance();
					}
				} else
					linearPly++;
				
				MoveNode mn = parseOneMove(linearPly);
				relPly++;
				head = linkMove(head, mn);
				if (mlHead == null)
					mlHead = mn;
			} while (checkEnd() == false);
			return mlHead;
		}
		
		private string fenString;
		
		private void parse(string fen, string str) {
			eng = new Engine();
			fenString = fen;
			eng.init(fen);
			
			gameStr = str;
			pos = len = 0;
			// Any exception thrown while tokenizing or replaying moves leaves a null root and sets
			// fError.
			try {
				advance();
				root = parseMoveList(null, 0);
			} catch (Exception) {
				root = null;
				fError = true;
			}
		}
		
		internal static MoveNode parse(string fen, string str, out bool fParseOK) {
			MLParser mlp = new MLParser();
			mlp.parse(fen, str);
			fParseOK = !mlp.fError;
			return mlp.root;
		}
	} //class MLParser
} //namespace brivalio.pgn
