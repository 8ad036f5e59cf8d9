/*
 * Marked obsolete; adds nothing to GroupContract beyond being a distinct local type.
 */
using JaltaLin.Contracts;
using SQLite;
using System;

namespace DorveRex.Core.LocalModel
{
    [Obsolete]
    public class GroupModel : GroupContract
    {

    }
}
