using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
namespace PrivoTec {
/// Error codes

public enum PrivoTecError
{
	/// <summary>
	/// Zero means success; the other codes count up from it in the order listed.
	/// </summary>
	kPrivoTecErrorNoError = 0,
	kPrivoTecErrorColorConversionFailed,
	kPrivoTecErrorColorExtractionFailed,
	kPrivoTecErrorDocumentWriteFailed,
	kPrivoTecErrorPrintFailed,
	kPrivoTecErrorFailedGettingtBox,
	kPrivoTecErrorPageFormatUnavailable,
	kPrivoTecErrorCannotSetColorSpace,
	kPrivoTecErrorDescriptionNotAvailable
}


/// This structure defines a PrivoTecPoint in the coordinate space (0,0) being located at the bottom left of a page

public struct PrivoTecPoint
{
	/// <summary>
	/// The origin is the bottom left of the page, so y increases towards the top.
	/// </summary>
	private double x;
	private double y;
};


/// This structure defines a PrivoTecSize

public struct PrivoTecSize
{
	private double width;
	private double height;
};


/// This structure defines a PrivoTecRect, where (0,0) represents the bottom left corner

public struct PrivoTecRect
{
	private PrivoTecPoint origin;
	private PrivoTecSize size;
};
}
