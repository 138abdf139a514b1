// Stand-in for Xamarin.Essentials' FeatureNotSupportedException: a device feature the phone lacks.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
