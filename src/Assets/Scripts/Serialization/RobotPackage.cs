/*
 * Bundles one robot for saving or sharing: its RobotData, its RobotMetadata, the preview image
 * bytes and the text of its scripts, all under one version-1 object. Serialize handles the four
 * fields in a fixed order, nesting the robot and metadata as objects and the scripts as an object
 * array. Because it is a struct, copies share the same metadata, robot data, byte array and script
 * list.
 */
using System.Collections.Generic;
using BeauData;

namespace Lorbetor
{
    public struct RobotPackage : ISerializedObject, ISerializedVersion
    {
        public RobotData robotData;
        public RobotMetadata metadata;
        public byte[] previewTexture;
        public List<ScriptData> scripts;

        public struct ScriptData : ISerializedObject, ISerializedVersion
        {
            public string relativePath;
            public string text;

            public ScriptData(string relativePath, string text)
            {
                this.relativePath = relativePath;
                this.text = text;
            }

            ushort ISerializedVersion.Version
            {
                get
                {
                    return 1;
                }
            }

            void ISerializedObject.Serialize(Serializer ioSerializer)
            {
                // The relative path is stored under the key name; reading and writing both use
                // that key, so renaming it would stop existing packages from loading their paths.
                ioSerializer.Serialize("name", ref this.relativePath);
                ioSerializer.Serialize("text", ref this.text);
            }
        }

        ushort ISerializedVersion.Version
        {
            get
            {
                return 1;
            }
        }

        public RobotPackage(RobotData robotData, RobotMetadata metadata, byte[] previewTexture, List<ScriptData> scripts)
        {
            this.robotData = robotData;
            this.metadata = metadata;
            this.previewTexture = previewTexture;
            this.scripts = scripts;
        }

        void ISerializedObject.Serialize(Serializer ioSerializer)
        {
            ioSerializer.Object("robotdata", ref robotData);
            ioSerializer.Object("metadata", ref metadata);
            ioSerializer.Array("preview_texture", ref previewTexture);
            ioSerializer.ObjectArray("scripts", ref scripts);
        }
    }
}
