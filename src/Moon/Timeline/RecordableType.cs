/*
 * Byte-sized kinds of recordable object, with Undefined last.
 */
namespace Moon.Timeline
{
	public enum RecordableType : byte
    {
        Instantiated = 0,
        ChildOfInstantiated = 1,
        SceneRecordable = 2,
        PuppetRecordable = 3,
        Undefined = 4,
    }
}
