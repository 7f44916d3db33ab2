// Stand-in for the host program's node: it creates a node for an extension as the host does when a
// user creates one, adds child components from the plug-in's table of component types, keeps the
// parameters set on it and writes traces to standard error.
using System;
using System.Collections.Generic;
using System.Text;

namespace IPETRONIK.IPEmotion.Acquisition.MalApi
{
    public class MalNode : IMalChannel
    {
        private readonly IDictionary<string, Type> componentTypes;
        private readonly List<MalNode> children = new List<MalNode>();
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        static MalNode()
        {
            // The host registers the code pages, so that windows-1252 can be read on this runtime.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public MalNode(IMalNodeExtension extension, IDictionary<string, Type> componentTypes)
        {
            this.componentTypes = componentTypes;
            Extension = extension;
            extension.MalNode = this;
            extension.InitAfterUserCreate();
        }

        public string Name { get; set; }

        public double DisplayMin { get; set; }

        public double DisplayMax { get; set; }

        public IMalNodeExtension Extension { get; }

        public IReadOnlyList<MalNode> Children
        {
            get { return children; }
        }

        public IReadOnlyDictionary<string, string> Parameters
        {
            get { return parameters; }
        }

        public IMalNode AddComponent(string name)
        {
            MalNode child = new MalNode((IMalNodeExtension)Activator.CreateInstance(componentTypes[name]), componentTypes);
            children.Add(child);
            return child;
        }

        public void SetParameter(string name, string value)
        {
            parameters[name] = value;
        }

        public void TraceInformation(string text)
        {
            Console.Error.WriteLine(text);
        }
    }
}
