/*
 * An empty view model with only a parameterless constructor and no state.
 */
namespace IxveZa
{
    public class InvitePickerViewModel
    {
        public InvitePickerViewModel ()
        {
        }
    }
}
