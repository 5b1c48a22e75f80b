using UnityEngine;
using XInputDotNetPure;
using UnityEngine.EventSystems;

public class XinputToEventSystem : MonoBehaviour {

	//Set true for controller navigation
	public bool forceSelectedButton = false;

	//The Current Button should be first item in menu
	private GameObject currentButton;

	//The AxisEventData and Base still allow for repeated for menu controls
	//It is too fast so a Timer is needed to set it up
	private UnityEngine.EventSystems.AxisEventData currentAxis;
		private UnityEngine.EventSystems.BaseEventData currentEvent;
	//Timer for scrolling
	private float timer = 0f;
	private float timeBetweenInputs = 0.5f;

	private float deadZone = 0.5f;

	//Controller States
	//"Left" & "Right Sticks" are under ThumbSticks, so remember this
	GamePadState state = new GamePadState();
	GamePadState prevState = new GamePadState();
	
	// Update is called once per frame
	void Update () {
		//Get the states of the Controller
		prevState = state;
		// prevState is taken first so A and B fire only on the frame they go from released to
		// pressed.
		state = GamePad.GetState (PlayerIndex.One);


		//Always keeps the first item in menu selected
		if(forceSelectedButton && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
		{
			// This restores the last captured selection, which stays null until the first capture.
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(currentButton);
		}

		//Timer is always running but the next two things reset the timer back to default
		if(timer <= 0f)
		{
			currentAxis = new UnityEngine.EventSystems.AxisEventData (UnityEngine.EventSystems.EventSystem.current);
			currentEvent= new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current);
			currentButton = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;

			// The X and Y checks are separate, so a diagonal push sends two moves in one window.
			if(state.ThumbSticks.Left.Y >= deadZone)
			{
				currentAxis.moveDir = UnityEngine.EventSystems.MoveDirection.Up;
				UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IMoveHandler>(currentButton, currentAxis, UnityEngine.EventSystems.ExecuteEvents.moveHandler);
			}
			if(state.ThumbSticks.Left.Y < -deadZone)
			{
				currentAxis.moveDir = UnityEngine.EventSystems.MoveDirection.Down;
				UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IMoveHandler>(currentButton, currentAxis, UnityEngine.EventSystems.ExecuteEvents.moveHandler);
			}
			if(state.ThumbSticks.Left.X < -deadZone)
			{
				currentAxis.moveDir = UnityEngine.EventSystems.MoveDirection.Left;
				UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IMoveHandler>(currentButton, currentAxis, UnityEngine.EventSystems.ExecuteEvents.moveHandler);
			}
			if(state.ThumbSticks.Left.X > deadZone)
			{
				currentAxis.moveDir = UnityEngine.EventSystems.MoveDirection.Right;
				UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IMoveHandler>(currentButton, currentAxis, UnityEngine.EventSystems.ExecuteEvents.moveHandler);
			}
			// This reset runs whether or not the stick moved, so the stick is only read once per
			// window. The timer counts down in real seconds, so the menu also moves while time is
			// frozen.
			timer = timeBetweenInputs;
		}

		//Times the Timer down
		timer -= Time.unscaledDeltaTime;

		//This is the proper way to control with Xbox Stuff
		//The State only has the button be pressed once until you let go of it and press it again
		if(state.Buttons.A == ButtonState.Pressed && prevState.Buttons.A == ButtonState.Released)
		{
			UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.ISubmitHandler>(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject, currentEvent, UnityEngine.EventSystems.ExecuteEvents.submitHandler);
		}

		//This is the proper way to control with Xbox Stuff
		//The State only has the button be pressed once until you let go of it and press it again
		if(state.Buttons.B == ButtonState.Pressed && prevState.Buttons.B == ButtonState.Released)
		{
			UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.ICancelHandler>(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject, currentEvent, UnityEngine.EventSystems.ExecuteEvents.cancelHandler);
		}
	}
}
