/*
 * Plain holder pairing an organization's Guid identifier with its name.
 */
using System;

namespace DorveRex.Core.LocalModel
{
    public class OrganizationModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
