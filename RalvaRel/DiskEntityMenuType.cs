/*
 * Names the three roles a disk entry's menu can take: unused, source or destination.
 */
using System.Windows;
using System.Windows.Controls;
using IBusinessLogic.Entities.Drive;
using IBusinessLogic.Entities;

namespace RalvaRel
{
    public enum DiskEntityMenuType
    {
        UNUSED = 0,
        SOURCE = 1,
        DESTINATION = 2
    }
}
