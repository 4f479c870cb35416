/*
 * Geometry layer kinds 0 to 4; MainPoly and Hole reuse 0 and 1.
 */
namespace euklid
{
public enum LayerTypeEnum : int
{
	Point = 0,
	Line = 1,
	Poly = 2,
	PolyFace = 3,
	MultiPoint = 4,
	Count = 5,
	Undefined = -1,
	MainPoly = 0,
	Hole = 1,
}
}
