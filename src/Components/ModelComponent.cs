/*
 * Attaches an XNA Model to a game object and shares the owner's PosRotScaleComponent, creating one
 * if the owner has none. SetNewModel stages a replacement model that PreUpdate installs.
 * GetBonePosition reads bone positions from the current model.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace IndieEngine.Components
{
	public class ModelComponent : GameObjectComponent
	{
		public Model Model { get { return model; } }

		private Model model;
		private Matrix parentTransform;
		PosRotScaleComponent posRotScaleComponent;
		/// <summary>
		/// Lets callers tell "no parent transform" apart from whatever value parentTransform
		/// happens to hold.
		/// </summary>
		bool isParentTransformSet;
		Matrix[] absoluteBoneTransforms;
		Model newModel;
		public void SetParentTransform(Matrix parentTransform)
		{
			this.parentTransform = parentTransform;
			isParentTransformSet = true;
		}
		public void RemoveParentTransform()
		{
			isParentTransformSet = false;
		}

		public ModelComponent(GameObject owner, Model model)
			: base(owner)
		{
			CreatePosRotScaleComponent();
			SetModel(model);
			AddModelToScene();
		}

		void CreatePosRotScaleComponent()
		{
			// Reuses an existing component so that every component on the owner shares one
			// position, rotation and scale.
			posRotScaleComponent = owner.FindComponentByType<PosRotScaleComponent>();
			if (posRotScaleComponent == null)
				posRotScaleComponent = new PosRotScaleComponent(owner);
		}
		protected void SetModel(Model model)
		{
			this.model = model;
			// Sized to the bone count so that CopyAbsoluteBoneTransformsTo in GetBonePosition has
			// one slot per bone.
			absoluteBoneTransforms = new Matrix[model.Bones.Count];
		}

		public void SetNewModel(Model model)
		{
			newModel = model;
		}

		protected void AddModelToScene()
		{
			CopyPosRotScaleToSceneObject();
		}
		public void CopyPosRotScaleToSceneObject()
		{
			var pos = posRotScaleComponent.GetTransform();
			if (isParentTransformSet) pos = pos * parentTransform;
		}

		public override void PreUpdate()
		{
			if (newModel != null)
			{
				SetModel(newModel);
				AddModelToScene();
			}

			CopyPosRotScaleToSceneObject();
		}
		public override void Update(TimeSpan timeSpan)
		{ }

		/// <summary>
		/// Transforms the origin by the bone's absolute matrix to get the bone's position in model
		/// space. An unknown name returns Vector3.Zero, the same value as a bone that sits at the
		/// origin.
		/// </summary>
		public Vector3 GetBonePosition(string boneName)
		{
			ModelBone bone = null;
			if (Model.Bones.TryGetValue(boneName, out bone))
			{
				Model.CopyAbsoluteBoneTransformsTo(absoluteBoneTransforms);
				return Vector3.Transform(Vector3.Zero, absoluteBoneTransforms[bone.Index]);
			}
			return Vector3.Zero;
		}

		public override void Clear()
		{
			base.Clear();
		}
	}
}
