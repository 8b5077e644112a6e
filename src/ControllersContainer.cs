using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ControllersContainer : MonoBehaviour {
	public bool InitializeOnAwake = true;
	private static bool IsContainerInitialized = false;
	private static bool IsControllersContainerCreated = false;
	private List<string> _noInitializeScenes = new List<string>() { "_Main Menu" };
	public List<GameObject> ControllersPrefabs;

	private void Awake()
	{
		// DontDestroyOnLoad runs before the duplicate check. The static flag outlives scenes, so
		// when a scene that holds another container loads, the copy is destroyed and the first
		// container and its controllers remain.
		DontDestroyOnLoad(gameObject);
		if (IsControllersContainerCreated)
		{
			Destroy(gameObject);
			return;
		}
		IsControllersContainerCreated = true;
		// Removing the handler before adding it keeps CallOnLevelLoad registered exactly once.
		SceneManager.sceneLoaded -= CallOnLevelLoad;
		SceneManager.sceneLoaded += CallOnLevelLoad;
		if (InitializeOnAwake) InitializeContainer();

		FacebookManager.Init();
	}
	/// <summary>
	/// Instantiates controllers from controllers prefabs.
	/// </summary>
	public void InitializeContainer() {
		// Instantiate GameObjects with controllersPrefabs and add theirs Controllers to the Containers
		foreach (var controllerPrefab in ControllersPrefabs) {
			// Each prefab needs an IController component on its root, or the Add on the next line
			// throws.
			var controller = Instantiate(controllerPrefab, Vector3.zero, Quaternion.identity, this.transform).GetComponent<IController>();
			Container.Add(controller.ControllerType, controller);
		}
		
		// Initialize Controllers
		foreach (var controller in Container.Controllers) {
			controller.Value.Initialize();
			// Disable Controllers
			controller.Value.DisableController();
		}
		IsContainerInitialized = true;
	}
	/// <summary>
	/// Enables controllers.
	/// </summary>
	public void EnableControllers() {
		foreach (var controller in Container.Controllers) {
			// Enable Controllers
			controller.Value.EnableController();
		}
	}
	/// <summary>
	/// Disables controllers.
	/// </summary>
	public void DisableControllers() {
		foreach (var controller in Container.Controllers) {
			// Disable Controllers
			controller.Value.DisableController();
		}
	}
	/// <summary>
	/// Registered event on new scene load. Initializes controllers if they are not initialized.
	/// </summary>
	public void CallOnLevelLoad(Scene scene, LoadSceneMode mode)
	{
		// Menu scenes disable controllers. Any other scene initializes the container once if Awake
		// skipped it, then enables controllers and starts the level.
		if (IsContainerInitialized)
		{
			if (_noInitializeScenes.Contains(scene.name))
			{
				// A finished level leaves time frozen; the menu runs at normal speed.
				Time.timeScale = 1;
				DisableControllers();
				return;
			}
		} else
		{
			if (_noInitializeScenes.Contains(scene.name)) return;
			InitializeContainer();
		}
		EnableControllers();
		Container.Get<LevelController>().OnSceneLoaded(scene.name);
	}
}
