/*
 * Exposes a sprue as an editable part: each user variable feeds one SprueNode input, and the
 * node's mesh output becomes this part's mesh. The node is created lazily on first access.
 * InitializeVars wires the variables and sets Root, so that step must run before the node can
 * parent the parts it spawns.
 */
using System;
using Telretor.Procedural;
using UnityEngine;

namespace Telretor {
	public class SpruePart : SmartPart {
		private SprueNode m_sprue;

		// Properties
		public PartControl[] parts {
			get { return sprue.Parts; }
			set { sprue.Parts = value; }
		}

		/// <summary>
		/// Lazy creation lets parts be assigned before InitializeVars runs.
		/// </summary>
		private SprueNode sprue {
			get {
				if (m_sprue == null) m_sprue = new SprueNode();
				return m_sprue;
			}
		}

		public ArchiveEntry[] GenerateArchive() {
			return sprue.GenerateArchive();
		}

		protected override void InitializeVars() {
			var radiusVar = AddVar("Radius", 5f, 100f, 50f);
			Node.Connect(radiusVar.OutValue, sprue.InRadius);

			var segVar = AddVar("Segments", 2f, 20f, 10f);
			segVar.WholeNumbers = true;
			Node.Connect(segVar.OutValue, sprue.InSegments);

			var bridgeWidthVar = AddVar("Bridge Width", 0.05f, 1f, 0.1f);
			Node.Connect(bridgeWidthVar.OutValue, sprue.InBridgeWidth);

			var spacingVar = AddVar("Min. Spacing", 0.5f, 10f, 1f);
			Node.Connect(spacingVar.OutValue, sprue.InSpacing);

			var lengthVar = AddVar("Branch Length", 0.5f, 100f, 20f);
			Node.Connect(lengthVar.OutValue, sprue.InBranchLength);

			// The height is inverted into an aspect ratio: 2 gives 0.5, and 0.5 gives 2.
			var heightVar = AddVar("Branch Height", 0.5f, 2f, 1f);
			Func<float, float> invert = inVal => 1f / inVal;
			ConversionNode<float, float> invertHeight = new ConversionNode<float, float>(1f, invert);
			Node.Connect(heightVar.OutValue, invertHeight.InValue);
			Node.Connect(invertHeight.OutValue, sprue.InAspectRatio);

			// A whole-number value of 0 or 1 is converted into a BranchProfile enum value.
			var profileVar = AddVar("Profile", 0f, 1f, 1f);
			profileVar.WholeNumbers = true;
			FloatToEnum<SprueGenerator.BranchProfile> convert = new FloatToEnum<SprueGenerator.BranchProfile>(0f);
			Node.Connect(profileVar.OutValue, convert.InValue);
			Node.Connect(convert.OutValue, sprue.InProfile);

			var taperVar = AddVar("Taper", 0.05f, 0.95f, 0.5f);
			Node.Connect(taperVar.OutValue, sprue.InTaper);

			var taperScaleVar = AddVar("Taper Scale", 0.05f, 1f, 0.5f);
			Node.Connect(taperScaleVar.OutValue, sprue.InTaperScale);

			var horOffSock = AddVar("Ball H Offset", -10f, 10f, 1f);
			Node.Connect(horOffSock.OutValue, sprue.InHorOffsetSocket);

			var vertOffSock = AddVar("Ball V Offset", -10f, 10f, 1f);
			Node.Connect(vertOffSock.OutValue, sprue.InVertOffsetSocket);

			var horOffJoint = AddVar("Socket H Offset", -10f, 10f, 1f);
			Node.Connect(horOffJoint.OutValue, sprue.InHorOffsetJoint);

			var vertOffJoint = AddVar("Socket V Offset", -10f, 10f, 1f);
			Node.Connect(vertOffJoint.OutValue, sprue.InVertOffsetJoint);

			// Parts spawned by the node are parented under this part's transform.
			sprue.Root = transform;
		}

		protected override Out<Mesh> OutMesh() {
			return sprue.OutMesh;
		}
	}
}
