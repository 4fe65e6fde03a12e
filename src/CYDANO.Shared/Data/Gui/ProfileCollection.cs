/*
 * A plain list of profiles with no members of its own.
 */
using System.Collections.Generic;

namespace CYDANO.Shared.Data.Gui
{
    public class ProfileCollection : List<Profile>
    {
    }
}
