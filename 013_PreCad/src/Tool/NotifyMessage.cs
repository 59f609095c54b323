/*
 * Notification kinds with fixed values 0 to 3, where None is 0.
 */
namespace PreCad.Tool;

public enum NotifyMessage
{
    None = 0,
    CurtrrentLayer = 1,
    ShapeAttribute = 2,
    UnitOfLength = 3,
}
