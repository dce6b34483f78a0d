/*
 * Holds four shared check and cross ImageSource values in black and white, which only BaseImages
 * itself can assign.
 */
using Aspire.Common.Managers;

namespace Aspire.Common.Resources.Images;

public partial class BaseImages
{
    public static ImageSource IsCheckPictBlack { get; private set; }
    public static ImageSource IsCrossPictBlack { get; private set; }
    public static ImageSource IsCheckPictWhite { get; private set; }
    public static ImageSource IsCrossPictWhite { get; private set; }
}
