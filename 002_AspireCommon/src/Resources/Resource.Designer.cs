namespace Aspire.Common;

public class Resource : _Microsoft.Android.Resource.Designer.Resource
{
}
