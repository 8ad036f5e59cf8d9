/*
 * Global permissions starting at an explicit zero, so the eight members run from 0 to 7 in
 * declaration order.
 */
using System;

namespace JaltaLin.Contracts
{
    public enum GlobalPermissions
    {
        ControlExternalSharing = 0,
        DeactivateProfiles,
        ModifyProfileUnits,
        UserAdministration,
        OrganizationGallery,
        WebApp,
        Progress,
        ModifyOpenDashboard
    };
}
