// Stand-in for the host program's API, which can't be had here: only the members the plug-in uses.
namespace IPETRONIK.IPEmotion.Acquisition.MalApi
{
    public interface IMalNodeExtension
    {
        void InitAfterUserCreate();

        void InitAfterLoad();

        void CleanupBeforeUserDelete();

        IMalNode MalNode { get; set; }
    }

    public interface IMalNode
    {
        string Name { get; set; }

        IMalNodeExtension Extension { get; }

        IMalNode AddComponent(string name);

        void SetParameter(string name, string value);

        void TraceInformation(string text);
    }

    public interface IMalChannel : IMalNode
    {
        double DisplayMin { get; set; }

        double DisplayMax { get; set; }
    }
}
