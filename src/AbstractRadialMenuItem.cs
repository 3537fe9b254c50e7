using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base class to be overridden for each menu slot
/// Handles simple set up and cleaning of the button
/// Performs the overriden call back method
/// </summary>
[RequireComponent(typeof(Button))]
public abstract class AbstractRadialMenuItem : MonoBehaviour
{
    public string toolTipText;
    public string interactionToDo;

    public delegate void RadialMenuCommand(InteractionDisplay caller, Vector3 _pos = default(Vector3));  // Gives you the Parent and the potential position into which the item should be placed

    private Button TheButton;                // NB the instance of the component -  not the prefab
    private RadialMenuCommand MenuCommand;    // The itme command to be executed

    /// <summary>
    /// Must run before SetupCallback, since both the button and the command are cached here.
    /// </summary>
    public void Awake()
    {
        // Get the instance
        TheButton = GetComponent<Button>();

        
        // Create the callback method
        MenuCommand = CommandMethod;
    }

    /// <summary>
    /// Subclasses implement the action; Awake binds it into MenuCommand.
    /// </summary>
    public abstract void CommandMethod(InteractionDisplay caller, Vector3 _pos = default(Vector3));
    

    /// <summary>
    /// Allows caller to setup the callback on the instance
    /// </summary>
    public void SetupCallback(InteractionDisplay caller, Vector3 _pos = default(Vector3))
    {    
        // Removing old listeners stops a reused button from also running callbacks from earlier
        // menus.
        TheButton.onClick.RemoveAllListeners();  // Clears callbacks
        TheButton.onClick.AddListener(delegate ()
            {                                
                MenuCommand(caller, _pos);  // Execure the callback with the optional position of the centre of the menu
                RadialMenu.Close();         // Do AFTER, or else the position info is lost
            }
        );
    }

}
