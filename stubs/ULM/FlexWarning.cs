// Stand-in for the FlexNet licensing library's warning, which can't be had here.
namespace ULM.FlexNet
{
    public struct FlexWarning
    {
        public string CodeName { get; }
        public string Description { get; }
    }
}
