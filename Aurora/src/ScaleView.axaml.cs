namespace Aurora;

public partial class ScaleView : BaseView
{
    public ScaleView() : base()
    {
        InitializeComponent(true);
    }
}
