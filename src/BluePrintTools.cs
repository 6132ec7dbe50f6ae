/// <summary>
/// Blueprint editing tools numbered 0 to 9, from Rect_Wall to WreckingBall.
/// </summary>
public enum BluePrintTools
{
	Rect_Wall = 0,
	Line_Wall = 1,
	Line_Door = 2,
	Line_Window = 3,
	Eraser = 4,
	Rect_Floor = 5,
	Rect_Roof = 6,
	Auto_Floor = 7,
	Auto_Roof = 8,
	WreckingBall = 9
}
