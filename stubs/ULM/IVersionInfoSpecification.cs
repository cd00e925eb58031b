// Stand-in for the FlexNet licensing library's version specification, which can't be had here.
namespace ULM
{
    public interface IVersionInfoSpecification : IFeatureSpecification
    {
        string Version { get; }
    }
}
