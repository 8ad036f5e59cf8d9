/*
 * Subclasses the location contract so that each location's text form is its inherited Name.
 */
namespace DorveRex.Core.LocalModel
{
    public class LocationModel : JaltaLin.Contracts.LocationContract
    {
        public override string ToString()
        {
            return Name;
        }
    }
}
