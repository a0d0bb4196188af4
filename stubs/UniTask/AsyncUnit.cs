// Part of the stand-in for Cysharp UniTask (UniTask): the empty result of a UniTask.
namespace Cysharp.Threading.Tasks
{
    public readonly struct AsyncUnit
    {
        public static readonly AsyncUnit Default = new AsyncUnit();
    }
}
