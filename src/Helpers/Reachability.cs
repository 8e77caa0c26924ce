/*
 * Declares an internal class whose only member is an empty no-argument constructor.
 */
using Xamarin.Forms;


namespace FenneLin.Helpers
{
    class Reachability
    {
        public Reachability()
        {
            
        }
    }
}
