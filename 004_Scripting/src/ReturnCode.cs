/*
 * Result code returned by OnSetPoint: None 0, OK 1, Error 2.
 */
namespace Scripting {
    public enum ReturnCode {
        None=0,
        OK = 1,
        Error = 2,
    }
}
