// Stand-in for the FlexNet licensing library's expiry specification, which can't be had here.
using System;

namespace ULM
{
    public interface ITimeBoundedSpecification : IFeatureSpecification
    {
        DateTime ExpirationDate { get; }
    }
}
