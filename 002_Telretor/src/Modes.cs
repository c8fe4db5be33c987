/// <summary>
/// The app's modes (StateControl.mode). StateControl's names come first; the other names the app's files use for the
/// same mode are aliases of them. Names no code ever sets keep values of their own.
/// </summary>
public enum Modes
{
	startUpLoading = 0,
	selectorView,
	modelEditing,
	sceneEditing,
	detailView,
	constructionView,
	realizerMode,

	// The selector.
	SELECTOR = selectorView,
	SELECT = selectorView,
	Selector = selectorView,
	MENU = selectorView,

	// The model editor: building and posing.
	MODEL_EDITOR = modelEditing,
	EDIT_MODEL = modelEditing,
	Editor = modelEditing,
	DESIGN = modelEditing,
	PartCustomize = modelEditing,
	EditPose = modelEditing,
	EDIT_MODE = modelEditing,
	Build = modelEditing,
	MODEL_VIEW = modelEditing,	// GridCube: the grid moves between the model's and the scene's views

	// The scene editor.
	SCENE_EDITOR = sceneEditing,
	EDIT_SCENE = sceneEditing,
	SceneCustomize = sceneEditing,
	PART_VIEW = sceneEditing,

	// The detail view of one part (the "3D view", painted and textured there).
	PART_DETAIL = detailView,
	DETAIL = detailView,
	CAMERA = detailView,
	BLUEPRINT = detailView,
	RECOLOR = detailView,

	// Building a blueprint.
	BLUEPRINT_EXECUTION = constructionView,
	CONSTRUCTION = constructionView,
	Construction = constructionView,
	Blueprint = constructionView,
	BuildMode = constructionView,
	PLAY = constructionView,

	// The print view.
	ASSEMBLED_MODEL = realizerMode,
	REALIZE = realizerMode,
	Print = realizerMode,

	// Never set.
	None = 7,
	CriticalCareKitView,
	BuildGalleryView,
	Pose,
	ANIM_MODE,
	GUIDED_EDIT,
	MULTI_LAYER,
	DELETE,
	JEWELRY_EXTRUDE,
	FROZEN,
	SELECTION,
	VARIATIONS,
	PAINT,
	MODIFY,
	POSE_VIEW,
	Play,
	Stage,
	Stow,
	Sleep,
	Local,
	EditMode,
	InfoEdit,
	PlaceStructure
}
