/*
 * Builds a vertical menu of choice options, each a group holding a scaled background image and a
 * label, plus a tooltip text area whose content follows the selected option. Options are stacked
 * in a fixed-width column and added to the traversal list, and selecting one raises an action
 * string carrying its index, which ProcessAction turns into the tooltip text. A fresh left click
 * while IsHoveringItem is true runs the selected item's single key-pressed action.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using IndieEngine.Components.D2;

namespace IndieEngine.Components
{
    public class UIChoiceMenuComponent : UIMenuComponent
    {
        /// <summary>
        /// options and tooltipTexts are appended together and nothing removes entries from either,
        /// so an option's index matches its tooltip even after RemoveOption.
        /// </summary>
        protected List<D2Group> options = new List<D2Group>();
        List<String> tooltipTexts = new List<String>();

        const float OptionHeight = 100;

        D2Group optionsGroup;

        Texture2D optionBackgroud;

        public UIChoiceMenuComponent(GameObject owner, Texture2D optionBackgroud) : base(owner)
        {
            this.optionBackgroud = optionBackgroud;

            optionsGroup = new D2Group(Root);
            optionsGroup.Size = new Vector2(300, 700);
            optionsGroup.HorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            optionsGroup.VerticalAlignment = D2Element.VerticalAlignmentType.Top;

            tooltip = new D2Text(Root);
            tooltip.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
            tooltip.HorizontalAlignment= D2Element.HorizontalAlignmentType.Right;
            tooltip.Size = new Vector2(600, 360);
            tooltip.SetFont("small");
        }
        D2Text tooltip;
        public void AddOption(String text, String acceptAction,String tooltipText)
        {
            D2Group newOption = new D2Group(optionsGroup);
            // An option takes only its own slot, so a click outside every option accepts nothing.
            newOption.Size = new Vector2(300, OptionHeight);
            // Slots are 100 units apart starting at -310: the first option sits at y -310, the
            // second at -210 and the third at -110.
            newOption.Position = options.Count * new Vector2(0, OptionHeight) + new Vector2(0, -310);
            AddToTraversionList(newOption);
            newOption.AddOnKeyPressedAction((int)MenuGameActionID.Accept, acceptAction);
            // The action name carries the option's index, which ProcessAction reads back to choose
            // the tooltip.
            newOption.OnSelectAction = "selected_option_" + options.Count;

            options.Add(newOption);
            tooltipTexts.Add(tooltipText);

            D2Image optionBck = new D2Image(newOption, optionBackgroud);
            optionBck.Scale = .7f;

            D2Text optionText = new D2Text(newOption, text);
            optionText.FontSize = 0.731f;
            optionText.Position = new Vector2(-5, 0);

            D2Animation selectedAnimation = D2AnimationFactory.CreateBouncingSelectedAnimation();
            D2AnimationFactory.AddColorChangeSelectedAnimation(selectedAnimation);
            selectedAnimation.Target = newOption;
            // The colour channel's override points that part of the animation at the text rather
            // than the group, so only the label changes colour.
            selectedAnimation.TargetOverrides[(int)D2Key.KeyType.Color] = optionText;
            newOption.SelectedAnimation = selectedAnimation;

            D2Animation deselectedAnimation = D2AnimationFactory.CreateBouncingDeselectedAnimation();
            deselectedAnimation.Target = newOption;
            deselectedAnimation.TargetOverrides[(int)D2Key.KeyType.Color] = optionText;
            newOption.DeselectedAnimation = deselectedAnimation;
            D2AnimationFactory.AddColorChangeDeselectedAnimation(deselectedAnimation);

        }

        public void RemoveOption(int index)
        {
            // The option is hidden and dropped from traversal but stays in options, keeping later
            // indices and tooltip entries aligned.
            options[index].IsHidden = true;
            RemoveFromTraversionList(options[index]);
            // Options from index onward move up one slot: removing option 1 of three moves option
            // 2 from -110 to -210, into the freed slot.
            for (int i = 0; i < options.Count; i++)
            {
                if (i < index)
                {
                    
                    options[i].Position += new Vector2(0, 0);
                }
                else
                {
                    options[i].Position -= new Vector2(0, OptionHeight);
                }
            }
        }

        protected override void ProcessAction(String action)
        {
            base.ProcessAction(action);
            if (action.StartsWith("selected_option_"))
            {
                // ParseInt receives the whole action string, and its result indexes tooltipTexts,
                // which lines up with options by position.
                int index = CommonTools.ParseInt(action);
                tooltip.SetText(tooltipTexts[index]);
            }
        }

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);



            // Acts only on the frame the left button goes down (down now, not down last frame),
            // while control is enabled and IsHoveringItem is true, and only when the selected item
            // has exactly one key-pressed action.
            if (ControlEnabled && IsHoveringItem && InputModule.Get.MouseControl.IsButtonLeft && !InputModule.Get.MouseControl.WasButtonLeft &&
                traversionList[selectedItem].OnKeyPressedActions.Count == 1)
            {
                ProcessAction(traversionList[selectedItem].OnKeyPressedActions[0].Value);
            }
        }
    }
}
