// Stand-in for the FlexNet licensing library's feature specification type, which can't be had here.
namespace ULM
{
    public interface IFeatureSpecification
    {
    }
}
