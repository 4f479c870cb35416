/*
 * Holds ARGB colors for fields and pieces and clones them shallowly; createSkin returns the font
 * skin for id 1 and the bitmap skin otherwise.
 */
using System;

namespace brivalio.ui.skin
{
	public class SkinParameter : ICloneable
	{
		public int WhiteFieldColor=unchecked((int)0xffff9933);
		public int BlackFieldColor=unchecked((int)0xffcc6600);
		public int WhitePieceColor=unchecked((int)0xffeeedd7);
		public int BlackPieceColor=unchecked((int)0xff323232);

		public int ChessSetIdx=0;

		public Object Clone()
		{
			return(MemberwiseClone());
		}

		public static ISkin createSkin(int id)
		{
			if(id==1)
				return(new FontSkin());
			return(new DefaultSkin());
		}
	}
}
