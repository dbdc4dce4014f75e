// Stands in for Android.Graphics drawing (Paint, Canvas) and Android.Graphics.Drawables: a ColorDrawable keeps its colour.
namespace Android.Graphics
{
    public partial class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
    }

    public partial class Canvas : Java.Lang.Object
    {
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract partial class Drawable : Java.Lang.Object { }

    public partial class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }
}
