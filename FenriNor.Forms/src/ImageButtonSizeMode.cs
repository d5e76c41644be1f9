/*
 * Values equal their PictureBoxSizeMode counterparts, so a direct cast maps each mode.
 */
namespace FenriNor.Forms
{
	using System.Windows.Forms;

	public enum ImageButtonSizeMode
	{
		Normal = 0,
		CenterImage = (int)PictureBoxSizeMode.CenterImage,
		StretchImage = (int)PictureBoxSizeMode.StretchImage
	}
}
