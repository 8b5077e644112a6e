/*
 * The controller contract; both controllers here leave its four lifecycle methods empty.
 */
using System;

public interface IController
{
	Type ControllerType { get; }
	void Initialize();
	void OnLevelLoad();
	void EnableController();
	void DisableController();
}
