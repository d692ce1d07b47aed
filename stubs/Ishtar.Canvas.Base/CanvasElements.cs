// Stand-in for the outside package Ishtar.Canvas.Base (not served by NuGet): the elements a ManagedCanvas hosts.
namespace Ishtar.Canvas.Base.Models.CanvasElements
{
    public interface ICanvasElement
    {
        bool NeedToRedraw { get; }
        Task Draw(ManagedCanvas canvas);
    }

    // Drawn before the other elements.
    public interface IBackgroundCanvasElement : ICanvasElement
    {
    }

    // Each handler returns true when it caught the event; alreadyCatched tells that an element above caught it.
    public interface IClickableCanvasElement : ICanvasElement
    {
        Task<bool> OnMouseClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
        Task<bool> OnMouseDblClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
    }

    public interface IMouseDownUpCanvasElement : ICanvasElement
    {
        Task<bool> OnMouseDown(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
        Task<bool> OnMouseUp(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
    }

    public interface IMouseMoveCanvasElement : ICanvasElement
    {
        Task<bool> OnMouseMouse(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
    }

    public interface IMouseOutCanvasElement : ICanvasElement
    {
        Task<bool> OnMouseOut(ManagedCanvas canvas, bool alreadyCatched);
    }
}

namespace Ishtar.Canvas.Base.Models.CanvasElements.Utils
{
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point()
        {
        }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
