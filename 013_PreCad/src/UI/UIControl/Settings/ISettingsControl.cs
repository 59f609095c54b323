/*
 * Contract for settings controls, whose only member is OnOk.
 */
namespace PreCad.UI.UIControl.Settings;

interface ISettingsControl
{
    //OKをクリックした際にコントロールが破棄されないので、明示的に設定内容を保存するメソッド。
    void OnOk();
}
