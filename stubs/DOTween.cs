// Stand-in for DOTween (DG.Tweening): StartupController and TitleController import the namespace and call nothing in it.
namespace DG.Tweening
{
    public static class DOTween { }
}
