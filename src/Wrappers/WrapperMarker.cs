/*
 * An empty public class that has only a parameterless constructor.
 */
namespace Wrappers
{
	public class WrapperMarker
	{
        public WrapperMarker()
        {
        }
    }
}
