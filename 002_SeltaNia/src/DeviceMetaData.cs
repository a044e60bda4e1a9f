/*
 * Value-type record of three strings, copied whole on each assignment.
 */
using System.Xml.Serialization;


public struct DeviceMetaData {
    public string name;
    public string nameSpace;
    public string autoLockId;

}
