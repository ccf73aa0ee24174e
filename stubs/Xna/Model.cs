// Stand-in for XNA 4.0 on this host: a model's bone hierarchy. Meshes and their drawing are the game's own
// here, so a model holds bones only.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class Model
    {
        /// <summary>
        /// Each bone's Index becomes its place in the list, so a parent must come before its children.
        /// </summary>
        public Model(IList<ModelBone> bones)
        {
            for (int i = 0; i < bones.Count; i++)
            {
                bones[i].Index = i;
            }

            Bones = new ModelBoneCollection(bones);
        }

        public ModelBoneCollection Bones { get; private set; }

        /// <summary>
        /// Each bone's transform times its parent's absolute transform.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            foreach (ModelBone bone in Bones)
            {
                destinationBoneTransforms[bone.Index] = bone.Parent == null
                    ? bone.Transform
                    : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }

    public sealed class ModelBone
    {
        public ModelBone(string name, Matrix transform, ModelBone parent)
        {
            Name = name;
            Transform = transform;
            Parent = parent;
        }

        public string Name { get; private set; }

        public int Index { get; internal set; }

        public Matrix Transform { get; private set; }

        public ModelBone Parent { get; private set; }
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> bones)
            : base(bones)
        {
        }

        public bool TryGetValue(string boneName, out ModelBone value)
        {
            foreach (ModelBone bone in this)
            {
                if (bone.Name == boneName)
                {
                    value = bone;
                    return true;
                }
            }

            value = null;
            return false;
        }
    }
}
