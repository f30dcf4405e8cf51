/*
 * Three privacy levels; UsagePlusModelData is 0, so an unassigned field holds it.
 */
using System.Reflection;

namespace VeerOffCloud.DataTypes
{

    [Obfuscation(Exclude = true)]
    internal enum PrivacySetting
    {
        UsagePlusModelData,
        Usage,
        NoLogging
    }
}
