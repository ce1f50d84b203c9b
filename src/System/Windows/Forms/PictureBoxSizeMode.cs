/*
 * How a picture is sized or placed, with Normal as zero.
 */
namespace System.Windows.Forms;

public enum PictureBoxSizeMode
{
	Normal,
	StretchImage,
	AutoSize,
	CenterImage,
	Zoom
}
