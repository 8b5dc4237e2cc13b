/*
 * Drives an in-game editor for where each hand UI element sits on the VR controllers, together
 * with a display cycle through named tool UI configs, and stores the results in
 * VRUIPlacementConfig. Awake builds the config list, fills the element dropdown and wires every
 * button, then hides the panel. Open, triggered by the Messenger message, shows the panel and
 * applies the selected tool config to the active hand; on first use it snapshots both hands into a
 * baseline and an editable copy. Picking an element loads its stored transform into three slider
 * groups, and slider changes write back into the copy and onto the live transform, which ApplyTo,
 * mirroring and export then use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using BeauRoutine;
using System.Linq;
using TMPro;
using BeauCast;

namespace Lorbetor
{
    /// <summary>
    /// Controller UI for customizing the layout of the hand ui
    /// </summary>
    public class VRControllerLayoutUI : MonoBehaviour
    {
        /// <summary>
        /// True while the hand being edited is hands[0]. It also selects the left-hand lists,
        /// because Init builds the left list from hands[0].
        /// </summary>
        bool isLeftHand = true;

        //UI elements
        [SerializeField] private TMPro.TMP_Dropdown m_ControllerElementDropdown;
        private Transform m_ActiveElementTransform;
        [SerializeField] private Vector3Sliders m_PositionSliders;
        [SerializeField] private Vector3Sliders m_RotationSliders;
        [SerializeField] private Vector3Sliders m_ScaleSliders;
        [SerializeField] private VRToolResources m_VRResources;
        [SerializeField] private VRToolUIConfig m_CustomizeConifg;
        [SerializeField] private Button m_ResetDefaultsButton;
        [SerializeField] private Button m_switchHandsButton;
        [SerializeField] private Button m_ExportButton;
        [SerializeField] private Button m_MirrorLeftToRightButton;

        //ui configs
        [SerializeField] private Button m_cycleUIConfigLeftButton;
        [SerializeField] private Button m_cycleUIConfigRightButton;
        [SerializeField] private TMPro.TextMeshProUGUI m_UIConfigDisplayText;
        /// <summary>
        /// Pairs a display label with each tool UI config. m_ActiveUIConfigIdx indexes this list,
        /// and activeUIConifg reads the config out of it.
        /// </summary>
        private List<Tuple<string, VRToolUIConfig>> m_ConfigTupleList = new List<Tuple<string, VRToolUIConfig>>();

        //additional options
        [Header("Page 2")]
        [SerializeField] private Toggle m_UpperTrackingToggle;

        //data/misc variables
        private VRUIPlacementConfig m_OnAwakeConfig;
        /// <summary>
        /// Editable copy taken in Init. Sliders, the upper tracking toggle, mirroring and export
        /// all read or change it, while m_OnAwakeConfig keeps the untouched baseline for
        /// ResetConfig.
        /// </summary>
        private VRUIPlacementConfig m_ActiveConfigData;
        private HandUI activeHandUI;
        /// <summary>
        /// Entry of m_ActiveConfigData for the element chosen in the dropdown. It is held by
        /// reference, so slider edits change the stored config directly.
        /// </summary>
        private VRUIElementData activeElementData;
        /// <summary>
        /// get the ui config tied to the active config index
        /// </summary>
        private VRToolUIConfig activeUIConifg => m_ConfigTupleList[m_ActiveUIConfigIdx].Item2;
        [NonSerialized] private Messenger m_Messenger;
        /// <summary>
        /// Makes sure Init runs only on the first Open, so the baseline is captured from the hands
        /// just once.
        /// </summary>
        private bool hasInitialized = false;
        private int m_ActiveUIConfigIdx;

        void Awake()
        {
            // The panel starts hidden. The rest of Awake still runs to completion, so the lists
            // and listeners are ready before Open shows it.
            gameObject.SetActive(false);

            //establish all the ui configs
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>("configCustomizeUI", m_CustomizeConifg));
            // nameof yields only the member name, for example "copyPasteToolUI", which becomes the
            // label shown in the cycle display.
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.copyPasteToolUI), m_VRResources.copyPasteToolUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.incrementUI), m_VRResources.incrementUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.inputFieldUI), m_VRResources.inputFieldUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.introUI), m_VRResources.introUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.jointUI), m_VRResources.jointUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.menuUI), m_VRResources.menuUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.paintUI), m_VRResources.paintUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.partUI), m_VRResources.partUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.playerTransformToolUI), m_VRResources.playerTransformToolUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.scrollbarUI), m_VRResources.scrollbarUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.selectToolUI), m_VRResources.selectToolUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.selectToolUI), m_VRResources.selectToolUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.transformUI), m_VRResources.transformUI));
            m_ConfigTupleList.Add(new Tuple<string, VRToolUIConfig>(nameof(m_VRResources.transmitterToolUI), m_VRResources.transmitterToolUI));
            // Index 0 is the customize UI's own config, so the panel starts with that layout
            // selected.
            m_ActiveUIConfigIdx = 0;

            //add ui config buttons
            m_cycleUIConfigLeftButton.onClick.AddListener(CycleUIConfigLeft);
            m_cycleUIConfigRightButton.onClick.AddListener(CycleUIConfigRight);

            // Runs before activeHandUI is looked up, so here it only sets the button states and
            // the label.
            UpdateConfigUIVisuals();

            //add all the vr ui elements to the drop down
            m_ControllerElementDropdown.ClearOptions();
            // The options are the VRUIElement names in declaration order. OnOptionChanged parses
            // the chosen label back into the enum, so the labels must stay equal to the names.
            m_ControllerElementDropdown.AddOptions(Enum.GetNames(typeof(VRUIElement)).ToList());

            if (m_ControllerElementDropdown.options.Count >= 2)
            {
                // Preselects the second element when there are at least two. Because the listener
                // is only added on the next line, OnOptionChanged is not called here.
                m_ControllerElementDropdown.value = 1;
            }
            m_ControllerElementDropdown.onValueChanged.AddListener(OnOptionChanged);

            //find the initial hand ui
            if (PlayerManager.vrPlayer.hands.Count > 0)
            {
                // There may be no hand yet at this point; Open looks up hands[0] again if this
                // leaves activeHandUI unset.
                activeHandUI = PlayerManager.vrPlayer.hands[0].UI;
            }

            //listen to a message indicating this menu will open for edits
            m_Messenger = Messenger.Require(this).Register(global::MainMenuUI.Message.VRConifg, Open);


            m_ResetDefaultsButton.onClick.AddListener(ResetConfig);

            m_ExportButton.onClick.AddListener(() =>
            {
                // Month, hour, minute and second are zero-padded to two digits but the day is not,
                // so the name takes the form vrlayout-MM-D-HHmmss.json under the project's
                // VRLayoutConfig folder.
                string path = $"Assets/Data/Controls/VRLayoutConfig/vrlayout-{DateTime.Now.Month:D2}-{DateTime.Now.Day.ToString()}-{DateTime.Now.Hour:D2}{DateTime.Now.Minute:D2}{DateTime.Now.Second:D2}.json";
                // Only m_ActiveConfigData is written, through its Serialize method, so the file
                // holds both hand lists and the additional options.
                IOUtil.SaveData(m_ActiveConfigData, path, BeauData.Serializer.Format.AutoDetect, BeauData.OutputOptions.PrettyPrint);

                //after the file is saved, update the button text and disable it
                m_ExportButton.GetComponentInChildren<TextMeshProUGUI>().text = "Exporting....";
                // The button stays disabled through both chained delays, 3.5 seconds in all: 1
                // second with the progress text, then 2.5 seconds with the saved path.
                m_ExportButton.interactable = false;

                //show the saved path, then revert back to the orginal button text
                BeauRoutine.Routine.StartDelay(() =>
                {
                    m_ExportButton.GetComponentInChildren<TextMeshProUGUI>().text = $"Saved at {path}";
                    BeauRoutine.Routine.StartDelay(() =>
                    {
                        m_ExportButton.GetComponentInChildren<TextMeshProUGUI>().text = $"Export to File";
                        m_ExportButton.interactable = true;
                    }, 2.5f);
                }, 1f);
            });
            m_switchHandsButton.onClick.AddListener(SwitchHand);
            // Option 0 is a child index under the controller model's ExtraFeatures object. The
            // change is applied to the active hand immediately, so the feature appears or hides as
            // the toggle moves.
            m_UpperTrackingToggle.onValueChanged.AddListener((bool val) =>
            {
                //enable/disable this additional option
                if (val) m_ActiveConfigData.additionalOptions.Add(0);
                else m_ActiveConfigData.additionalOptions.Remove(0);
                m_ActiveConfigData.ApplyTo(activeHandUI.hand);
            });

            m_MirrorLeftToRightButton.onClick.AddListener(MirrorActiveHand); ;
        }

        /// <summary>
        /// initializes some default customize configuration slider settings for each ui element and other settings
        /// </summary>
        private void Init()
        {
            // Both configs read hands[0] and its other hand. Because these are two separate
            // constructions, the baseline and the editable copy hold separate element objects, and
            // editing one leaves the other intact.
            VRHandBase hand = PlayerManager.vrPlayer.hands[0];
            m_OnAwakeConfig = new VRUIPlacementConfig(hand);
            m_ActiveConfigData = new VRUIPlacementConfig(hand);

            hasInitialized = true;
        }

        /// <summary>
        /// switches to customize the other hand
        /// </summary>
        private void SwitchHand()
        {
            //refresh the tool UI so it responds to the new hand
            VRTool tool = activeHandUI.tool;
            // Assigning a temporary VRMenuTool first makes the reassignment an actual change of
            // tool, so the original tool is set up again on the hand being left. Close uses the
            // same swap.
            activeHandUI.tool = new VRMenuTool();
            activeHandUI.tool = tool;

            if (isLeftHand)
            {
                // Editing moves to the other hand of hands[0], which matches the right-hand list
                // in m_ActiveConfigData. The selected tool config is applied to that hand as well.
                activeHandUI = PlayerManager.vrPlayer.hands[0].otherHand.UI;
                activeHandUI.SetConfig_DEBUG(activeUIConifg);
                isLeftHand = false;
            }
            else
            {
                activeHandUI = PlayerManager.vrPlayer.hands[0].UI;
                activeHandUI.SetConfig_DEBUG(activeUIConifg);
                isLeftHand = true;
            }

            // Reloads the target transform and the sliders for the current element from the newly
            // selected hand's list.
            OnOptionChanged(m_ControllerElementDropdown.value);
        }

        /// <summary>
        /// the button will also set the main player to look like the other hand as it's easier for the dev to work that way
        /// </summary>
        private void MirrorActiveHand()
        {
            // When editing hands[0], the left list is mirrored onto the right; otherwise the right
            // list is mirrored onto the left. The result is then applied to the hand that is not
            // being edited, so the copy shows there at once.
            if (isLeftHand )
                m_ActiveConfigData.MirrorLeftToRight();
            else
                m_ActiveConfigData.MirrorRightToLeft();
            
            m_ActiveConfigData.ApplyTo(activeHandUI.hand.otherHand);
            OnOptionChanged(m_ControllerElementDropdown.value);
        }

        /// <summary>
        /// Opens the customize controller menu
        /// </summary>
        public void Open()
        {

            //Ensure there is an active hand first, this can be null on boot
            if(activeHandUI == null)
            {
                // Open can arrive before Awake found any hand; by this point hands[0] has to
                // exist.
                activeHandUI = PlayerManager.vrPlayer.hands[0].UI;
            }

            gameObject.SetActive(true);
            activeHandUI.SetConfig_DEBUG(activeUIConifg);
            // Init has to run before the dropdown value is set below, because that can call
            // OnOptionChanged, which reads m_ActiveConfigData.
            if (!hasInitialized) Init();
            // Setting the value fires OnOptionChanged only when it differs from the current one.
            // Awake preselected 1, so the first Open loads element 0 into the sliders.
            m_ControllerElementDropdown.value = 0;
        }

        /// <summary>
        /// closes the button controller customize UI and returns the hand ui to its default settings
        /// </summary>
        public void Close()
        {
            gameObject.SetActive(false);

            //reset the tool to remove changes made in this UI
            //controlled changes will still show however
            VRTool tool = activeHandUI.tool;
            activeHandUI.tool = new VRMenuTool();
            activeHandUI.tool = tool;
        }

        /// <summary>
        /// Occurs when the drop-down selection changes
        /// Initializes UI element with values in m_ActiveConfigData
        /// </summary>
        /// <param name="inOption"></param>
        private void OnOptionChanged(int inOption)
        {
            Debug.Log("Option Changed!");
            // Turns the option label back into the enum. Enum.Parse throws if the label is not a
            // VRUIElement name.
            VRUIElement element = (VRUIElement)Enum.Parse(typeof(VRUIElement), m_ControllerElementDropdown.options[inOption].text);

            //enumerable query
            activeElementData = isLeftHand
                ? (from searchEle in m_ActiveConfigData.leftHandConfigElementData
                   where searchEle.elementId == element
                   select searchEle).FirstOrDefault()
                : (from searchEle in m_ActiveConfigData.rightHandConfigElementData
                   where searchEle.elementId == element
                   select searchEle).FirstOrDefault();
            // The constructor fills each list with every VRUIElement value, so the query finds an
            // entry for any name taken from the dropdown.
            m_ActiveElementTransform = VRUIElementData.GetElementTransform(activeElementData.elementId, activeHandUI);

            //initialize sliders
            m_PositionSliders.Init(activeElementData.localPosition, true);
            m_RotationSliders.Init(activeElementData.localEulerAngles, true);
            m_ScaleSliders.Init(activeElementData.localScale, true);

            // Each handler reads all three cached vectors, so a change in any one slider group
            // rewrites position, rotation and scale together.
            m_PositionSliders.OnVector3ValueChanged += SetFromSliderData;
            m_RotationSliders.OnVector3ValueChanged += SetFromSliderData;
            m_ScaleSliders.OnVector3ValueChanged += SetFromSliderData;

        }
        /// <summary>
        /// this will apply live updates making the dev able to fine tune the position of elements
        /// </summary>
        /// <param name="a"></param>
        public void SetFromSliderData(Vector3 a)
        {
            //cache changes
            activeElementData.localPosition = m_PositionSliders.CachedVector3;
            activeElementData.localEulerAngles = m_RotationSliders.CachedVector3;
            activeElementData.localScale = m_ScaleSliders.CachedVector3;

            // The data is written before the live transform, so an export or a later ApplyTo
            // reproduces what is on screen.
            m_ActiveElementTransform.localPosition = m_PositionSliders.CachedVector3;
            m_ActiveElementTransform.localEulerAngles = m_RotationSliders.CachedVector3;

            // BaseScale takes only the x component of the scale; for example, a scale of (1.2, 1,
            // 1) gives a BaseScale of 1.2.
            VRToolButton button = VRUIElementData.GetElementVRToolButton(activeElementData.elementId, activeHandUI);
            if (button)
                button.BaseScale = m_ScaleSliders.CachedVector3.x;

            m_ActiveElementTransform.localScale = m_ScaleSliders.CachedVector3;
        }

        /// <summary>
        /// remove all the changes made in the unity editor UI controls,
        /// this will NOT undo changes that were exported
        /// </summary>
        public void ResetConfig()
        {
            // Reads the baseline list for the hand being edited, so only the current element on
            // the current hand goes back to its original values.
            var handSlider = isLeftHand ? m_OnAwakeConfig.leftHandConfigElementData : m_OnAwakeConfig.rightHandConfigElementData;

            VRUIElementData baseData = (from searchEle in handSlider
                                        where searchEle.elementId == activeElementData.elementId
                                        select searchEle).FirstOrDefault();
            //update visuals
            m_PositionSliders.Init(baseData.localPosition, false);
            m_RotationSliders.Init(baseData.localEulerAngles, false);
            m_ScaleSliders.Init(baseData.localScale, false);
        }

        /// <summary>
        /// moves the active ui config to the left
        /// </summary>
        private void CycleUIConfigLeft()
        {
            m_ActiveUIConfigIdx--;

            //wrap it around if it reaches 0
            if(m_ActiveUIConfigIdx < 0)
            {
                // Example: with the 15 entries added in Awake, stepping left from 0 wraps to 14.
                m_ActiveUIConfigIdx = m_ConfigTupleList.Count - 1;
            }

            UpdateConfigUIVisuals();
        }

        /// <summary>
        /// moves the active ui config to the right
        /// </summary>
        private void CycleUIConfigRight()
        {
            m_ActiveUIConfigIdx++;

            //wrap it around if it reaches the max
            if (m_ActiveUIConfigIdx >= m_ConfigTupleList.Count)
            {
                // Stepping right from the last index wraps back to 0.
                m_ActiveUIConfigIdx = 0;
            }

            UpdateConfigUIVisuals();
        }
        /// <summary>
        /// responsible for the visual updates of the config UI 
        /// </summary>
        private void UpdateConfigUIVisuals()
        {
            //cycleLeft interactible only if there are options left on the left 
            m_cycleUIConfigLeftButton.interactable = m_ActiveUIConfigIdx != 0;
            // Each button is disabled at its end of the list, so pressing these buttons never
            // reaches the wrap-around in the cycle methods.
            m_cycleUIConfigRightButton.interactable = m_ActiveUIConfigIdx != (m_ConfigTupleList.Count - 1);

            //update text
            m_UIConfigDisplayText.text = m_ConfigTupleList[m_ActiveUIConfigIdx].Item1;

            //if executed before OnAwake it will force evaluate an empty hand and will crash
            if (activeHandUI) activeHandUI.SetConfig_DEBUG(activeUIConifg);
        }


    }

    /// <summary>
    /// storage every ui element for one hand
    /// </summary>
    [Serializable]
    public class VRUIPlacementConfig : BeauData.ISerializedObject
    {
        //UI element customization data
        public List<VRUIElementData> leftHandConfigElementData;
        /// <summary>
        /// Both lists are filled in VRUIElement declaration order by the hand constructor, but
        /// every lookup searches by elementId rather than by position.
        /// </summary>
        public List<VRUIElementData> rightHandConfigElementData;
        /// <summary>
        /// Child indices under the controller model's ExtraFeatures object that ApplyTo switches
        /// on.
        /// </summary>
        public List<int> additionalOptions;

        /// <summary>
        /// Leaves every list null, so they are set either by the serializer or by the caller.
        /// </summary>
        public VRUIPlacementConfig() { }
        public VRUIPlacementConfig(VRHandBase inHand)
        {
            // inHand's elements go into the left list and its other hand's into the right,
            // whatever inHand's handedness is, while ApplyTo picks a list by handedness.
            HandUI activeHandui = inHand.UI;
            HandUI otherHandUi = inHand.otherHand.UI;

            //start the enumeration process
            leftHandConfigElementData = new List<VRUIElementData>();
            rightHandConfigElementData = new List<VRUIElementData>();

            foreach (VRUIElement ele in Enum.GetValues(typeof(VRUIElement)))
            {
                leftHandConfigElementData.Add(new VRUIElementData(ele, activeHandui));
                rightHandConfigElementData.Add(new VRUIElementData(ele, otherHandUi));
            }

            additionalOptions = new List<int>();
        }
        /// <summary>
        /// applies the configuration data to the passed in VR hand
        /// </summary>
        /// <param name="inHand"></param>
        public void ApplyTo(VRHandBase inHand)
        {
            //the active hand
            List<VRUIElementData> activeData = inHand.handedness == Handedness.Left ? leftHandConfigElementData : rightHandConfigElementData;
            // The list is chosen by the hand's handedness; for example, a Left hand uses
            // leftHandConfigElementData.
            foreach (VRUIElementData eleData in activeData)
            {
                // Button2 is skipped entirely, so its stored values are never applied to a hand.
                if (eleData.elementId != VRUIElement.Button2)
                {
                    Transform eleT = VRUIElementData.GetElementTransform(eleData.elementId, inHand.UI);

                    //apply all the element data and set it to the active hand
                    eleT.localPosition = eleData.localPosition;
                    eleT.localEulerAngles = eleData.localEulerAngles;

                    //controller model scale hasn't been supported yet
                    if (eleData.elementId != VRUIElement.ControllerModel)
                    {
                        // ControllerModel receives its position and rotation from the data, but
                        // its scale is left as it is.
                        eleT.localScale = eleData.localScale;


                        //This will update the watch modelUI for when the player recenters.
                        if (Application.isPlaying)//odd case when clicking on the UI button in the editor
                        {
                            // Outside play mode only the transform is set, and the button's
                            // BaseScale is left untouched.
                            VRToolButton button = VRUIElementData.GetElementVRToolButton(eleData.elementId, inHand.UI);
                            if (button)
                                button.BaseScale = eleData.localScale.x;
                        }
                    }
                }
            }

            //we want to customize additional models aswell
            //handle the additional options (elements that are out of range can be turned on or off)
            VRControllerModel controllerModel = inHand.GetComponentInChildren<VRControllerModel>();

            if (controllerModel)
            {
                // Expects the controller model to have at least one child; under the first child
                // an ExtraFeatures object may sit.
                Transform extraLayoutParent = controllerModel.transform.GetChild(0).Find("ExtraFeatures");

                if (extraLayoutParent)
                {
                    //hide every extra feature
                    for (int c = 0; c < extraLayoutParent.childCount; c++)
                    {
                        // Every feature is hidden first, so indices removed from additionalOptions
                        // turn off and only the indices still listed come back on.
                        extraLayoutParent.GetChild(c).gameObject.SetActive(false);
                    }

                    //init the additonal features that were selected, typically these won't be available 
                    //on every controller model
                    foreach (int additionalFeatureIdx in additionalOptions)
                    {
                        // Each index has to be below childCount, otherwise GetChild throws.
                        extraLayoutParent.GetChild(additionalFeatureIdx).gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// this will override all the right hand parameters to match the left hand
        /// </summary>
        public void MirrorLeftToRight()
        {
            MirrorConfig(leftHandConfigElementData, rightHandConfigElementData);
        }

        /// <summary>
        /// this will override all the left hand parameters to match the right hand
        /// </summary>
        public void MirrorRightToLeft()
        {
            MirrorConfig(rightHandConfigElementData, leftHandConfigElementData);
        }

        /// <summary>
        /// Each source element's matching destination entry, found by elementId, gets a left-right
        /// mirror: x position negated, y and z rotation negated. For example, position (0.1, 0.2,
        /// 0.3) and rotation (10, 20, 30) become (-0.1, 0.2, 0.3) and (10, -20, -30). Scale is
        /// copied for every element except ControllerModel.
        /// </summary>
        private void MirrorConfig(List<VRUIElementData> sourceData, List<VRUIElementData> destinationData)
        {
            foreach (VRUIElementData sourceEleData in sourceData)
            {
                VRUIElementData destEleData = (from searchEle in destinationData
                                               where searchEle.elementId == sourceEleData.elementId
                                               select searchEle).FirstOrDefault();

                // Source elements with no matching destination entry are skipped.
                if (destEleData != null)
                {
                    //controller model scale is not mirrored
                    if (sourceEleData.elementId == VRUIElement.ControllerModel)
                    {
                        destEleData.localPosition = new Vector3(-sourceEleData.localPosition.x, sourceEleData.localPosition.y, sourceEleData.localPosition.z);
                        destEleData.localEulerAngles = new Vector3(sourceEleData.localEulerAngles.x, -sourceEleData.localEulerAngles.y, -sourceEleData.localEulerAngles.z);
                    }
                    else
                    {
                        destEleData.localPosition = new Vector3(-sourceEleData.localPosition.x, sourceEleData.localPosition.y, sourceEleData.localPosition.z);
                        destEleData.localEulerAngles = new Vector3(sourceEleData.localEulerAngles.x, -sourceEleData.localEulerAngles.y, -sourceEleData.localEulerAngles.z);
                        destEleData.localScale = sourceEleData.localScale; ;
                    }
                }
            }
        }

        /// <summary>
        /// These keys set the layout of the file written by the export button; loading reads
        /// entries under the same keys.
        /// </summary>
        void BeauData.ISerializedObject.Serialize(BeauData.Serializer ioSerializer)
        {
            ioSerializer.ObjectArray("leftHandConfig", ref leftHandConfigElementData);
            ioSerializer.ObjectArray("rightHandConfig", ref rightHandConfigElementData);
            ioSerializer.Array("additionalOptions", ref additionalOptions);
        }
    }
}
