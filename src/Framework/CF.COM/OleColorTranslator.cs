/*
 * Converts between OLE color integers and System.Drawing colors. A negative value whose low five
 * bits index colorTable is read as a system color. Any other value is unpacked as red in the low
 * byte, then green, then blue.
 */
using System.Drawing;

namespace Odyssey.CFCOM
{
	public class OleColorTranslator
	{
		private OleColorTranslator() {}

		private static System.Drawing.Color[] colorTable = new System.Drawing.Color[] {
			System.Drawing.SystemColors.ScrollBar,
			System.Drawing.SystemColors.Desktop,
			System.Drawing.SystemColors.ActiveCaption,
			System.Drawing.SystemColors.InactiveCaption,
			System.Drawing.SystemColors.Menu,
			System.Drawing.SystemColors.Window,
			System.Drawing.SystemColors.WindowFrame,
			System.Drawing.SystemColors.MenuText,
			System.Drawing.SystemColors.WindowText,
			System.Drawing.SystemColors.ActiveCaptionText,
			System.Drawing.SystemColors.ActiveBorder,
			System.Drawing.SystemColors.InactiveBorder,
			System.Drawing.SystemColors.AppWorkspace,
			System.Drawing.SystemColors.Highlight,
			System.Drawing.SystemColors.HighlightText,
			System.Drawing.SystemColors.Control,
			System.Drawing.SystemColors.ControlDark,
			System.Drawing.SystemColors.GrayText,
			System.Drawing.SystemColors.ControlText,
			System.Drawing.SystemColors.InactiveCaptionText,
			System.Drawing.SystemColors.ControlLightLight,
			System.Drawing.SystemColors.ControlDarkDark,
			System.Drawing.SystemColors.ControlLight,
			System.Drawing.SystemColors.InfoText,
			System.Drawing.SystemColors.Info,
		};
		
		public static Color FromOle(int oleColor) {
			// For example, int.MinValue + 5 gives SystemColors.Window. A negative value with low
			// bits of 25 or more falls through to the RGB branch.
			if ((oleColor < 0) && ((oleColor & 0x1f) < colorTable.Length)) {
				///// System color ref.
				return colorTable[oleColor & 0x1f];
			} else {
				return Color.FromArgb(
					oleColor & 0xff,
					(oleColor >> 8) & 0xff,
					(oleColor >> 16) & 0xff);
			}
		}//FromOle()

		public static int ToOle(Color color) {
			if (color.IsSystemColor) {
				for (int i = 0, ccolorTable = colorTable.Length; i < ccolorTable; i++) {
					// Only colors present in the table get the int.MinValue + index code. Other
					// colors fall through to packing, so R=1, G=2, B=3 gives 0x030201.
					if (color == colorTable[i]) {
						return int.MinValue + i;
					}
				}
			}
			return (color.B << 16) | (color.G << 8) | color.R;
		}//ToOle()

	}//OleColorTranslator
}
