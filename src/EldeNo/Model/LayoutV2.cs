/*
 * Derives layout metrics from one switch: with UseLayoutV2 the corner radius, control corner
 * radius and padding are 10, 5 and 10; without it all three are 0.
 */
namespace EldeNo.Model
{
    public class LayoutV2
    {
        public bool UseLayoutV2 = false;

        public bool ShowBackgroundImageOnlyInMainMenuPage => !UseLayoutV2;
        public int CornerRadius => UseLayoutV2 ? 10 : 0;
        public int ControlCornerRadius => UseLayoutV2 ? 5 : 0;
        public int Padding => UseLayoutV2 ? 10 : 0;
    }
}
