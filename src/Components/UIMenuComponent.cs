using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using IndieEngine.Components.D2;

namespace IndieEngine.Components {
    public class UIMenuComponent : D2Component {
		
        public enum TraversionAxis {
            Vertical,
            Horizontal
        }
		
		protected TraversionAxis traversionAxis = TraversionAxis.Vertical;
		
		private Controller controller;
		public Controller Controller {
			get {
				return controller;
			}
			set {
				this.controller = value;
			}
		}

        private bool enableControlWhenAnimationsFinished = false;
        public bool EnableControlWhenAnimationsFinished {
            get {
                return enableControlWhenAnimationsFinished;
            }
            set {
                enableControlWhenAnimationsFinished = value;
            }
        }
        
        public SoundEffect SelectionSound { get; set; }

        private bool controlEnabled = true;
        public bool ControlEnabled {
            get {
                return controlEnabled;
            }
            set {
                controlEnabled = value;
            }
        }
        public bool IsCyclic { get; set; }

        protected int selectedItem = -1;
        protected List<D2Element> traversionList = new List<D2Element>();
		
		
		public bool IsQuickScrollEnabled { get; set; }
        private float quickScrollHoldingTime = 0;
        private float quickScrollInitTime = 0.4f;
        private float quickScrollCooldownTime = 0.1f;

        protected bool hoverSelectionEnabled = true;
		
		public bool IsHoveringItem = false;
		
		public UIMenuComponent(GameObject owner) : base(owner, true) {
			Enabled = false;
			enabled = false;
            IsCyclic = true;
		}

#if RELEASE
		public static void LoadContent() {
#else
        public static new void LoadContent() {
#endif
            Controller.DeclareGameAction((int)MenuGameActionID.MoveX);
            Controller.AddControlEntry(     (int)MenuGameActionID.MoveX, (int)Controller.ControlKey.PadDirectionalAxisX);
            Controller.AddControlEntry((int)MenuGameActionID.MoveX, (int)Controller.ControlKey.KeyboardArrowsLeftRight);


            Controller.DeclareGameAction((int)MenuGameActionID.MoveY);
            Controller.AddControlEntry( (int)MenuGameActionID.MoveY, (int)Controller.ControlKey.PadDirectionalAxisY);
			Controller.AddControlEntry((int)MenuGameActionID.MoveY, (int)Controller.ControlKey.KeyboardArrowsUpDown);

            Controller.DeclareGameAction((int)MenuGameActionID.Accept);
            Controller.AddControlEntry( (int)MenuGameActionID.Accept, (int)Controller.ControlKey.PadA);
			Controller.AddControlEntry((int)MenuGameActionID.Accept, (int)Controller.ControlKey.Keyboard + (int)Keys.Enter);
			Controller.AddControlEntry((int)MenuGameActionID.Accept, (int)Controller.ControlKey.Keyboard + (int)Keys.Space);

            Controller.DeclareGameAction((int)MenuGameActionID.Back);
            Controller.AddControlEntry((int)MenuGameActionID.Back, (int)Controller.ControlKey.PadB);
            Controller.AddControlEntry((int)MenuGameActionID.Back, (int)Controller.ControlKey.Keyboard + (int)Keys.Escape);

            Controller.DeclareGameAction((int)MenuGameActionID.Buy);
            Controller.AddControlEntry((int)MenuGameActionID.Buy, (int)Controller.ControlKey.Keyboard + (int)Keys.Enter);
            Controller.AddControlEntry( (int)MenuGameActionID.Buy, (int)Controller.ControlKey.PadY);
        }

        public enum MenuGameActionID
        {
            MoveX = 113730,
            MoveY = 113731,
            Accept = 113732,
            Back = 113733,
            Buy = 113734,
        }

        public override void Update(TimeSpan timeSpan) {
            base.Update(timeSpan);
			
			// after all animations are finished we enable control again
			if (EnableControlWhenAnimationsFinished && playedAnimations.Count == 0) {
				EnableControlWhenAnimationsFinished = false;
				ControlEnabled = true;
			}
			
			// do not highlight anything if our control is disabled (i.e. we are not the currently shown menu)
			if (!controlEnabled)
				IsHoveringItem = false;
			
            if (controlEnabled)
            {
				Controller c = Controller;
				if (c == null)
					c = InputModule.Get.MainController;
			
                // go back one menu
                if (c.getBool((int)MenuGameActionID.Back, true)) {
					ProcessAction("menu_back");
				}
				
				if (traversionList.Count > 0) {
					if (selectedItem == -1) {
						selectedItem = 0;
						OnElementSelected(traversionList[selectedItem], false);
					}
					
					int moveDelta = 0; // change in selectedItem from current input (0 if there was no input this frame)
					if (traversionAxis == TraversionAxis.Horizontal)
						moveDelta = c.GetAxisChange((int)MenuGameActionID.MoveX);
					if (traversionAxis == TraversionAxis.Vertical)
						moveDelta = -c.GetAxisChange((int)MenuGameActionID.MoveY);

                    bool playSelectionSound = true;

					// enable quick scroll on long press
					if (IsQuickScrollEnabled) {
						float axisValue = 0;
						if (traversionAxis == TraversionAxis.Horizontal)
							axisValue = c.getFloat((int)MenuGameActionID.MoveX);
						if (traversionAxis == TraversionAxis.Vertical)
							axisValue = -c.getFloat((int)MenuGameActionID.MoveY);
	
	                    if (Math.Abs(axisValue) < 0.5f)
	                        axisValue = 0;

	                    if (axisValue != 0)
	                        quickScrollHoldingTime += timeSpan.TotalSecondsF();
	                    else
	                        quickScrollHoldingTime = 0;
						
	                    if (quickScrollHoldingTime > quickScrollCooldownTime + quickScrollInitTime)
	                    {
	                        quickScrollHoldingTime -= quickScrollCooldownTime;
	                        moveDelta = Math.Sign(axisValue);
                            playSelectionSound = false;
                        }
					}
					
									
					// mouse hover over single selection
					if (InputModule.Get.MouseControl.WasMouseMoved && hoverSelectionEnabled) {
						IsHoveringItem = false;
						for (int i = 0; i < traversionList.Count; i++) {
							if (traversionList[i].IsInside(InputModule.Get.MouseControl.MousePosition, 0) && !traversionList[i].IsHidden) {
		                        // The last item under the mouse is the one drawn on top; when it is the
		                        // selected one, no move is left from items before it.
		                        moveDelta = i - selectedItem;
		                            
								IsHoveringItem = true;
							}
						}
                    }



                    if (moveDelta != 0) {
						if (IsCyclic) {
							OnElementDeselected(traversionList[selectedItem]);
                            if(traversionList.Count > 1)
    							selectedItem = CommonTools.positiveMod(selectedItem + moveDelta, traversionList.Count);
							OnElementSelected(traversionList[selectedItem], playSelectionSound);
						} else {
							int oldSelectedItem = selectedItem;
							selectedItem = (int)MathHelper.Clamp(selectedItem + moveDelta, 0, traversionList.Count - 1);
							if (oldSelectedItem != selectedItem) {
								OnElementDeselected(traversionList[oldSelectedItem]);
								OnElementSelected(traversionList[selectedItem], playSelectionSound);
							}
						}
                    }
					
					// Perform centralized actions based on element's onKeyPressedActions list
					List<KeyValuePair<int, string>> onKeyPressedActions = traversionList[selectedItem].OnKeyPressedActions;
					if (onKeyPressedActions != null) {
					    foreach (KeyValuePair<int, string> pair in onKeyPressedActions) {
					        if (c.getBool(pair.Key, true))
					            ProcessAction(pair.Value);
					    }
					}
				}
            }
        }
		
		protected virtual void OnElementSelected(D2Element element, bool playSelectionSound) {
			element.OnSelected();
			if (SelectionSound != null) {
				if (playSelectionSound)
	                SoundModule.Get.playSingleSound(SelectionSound);
			}
			if (element.OnSelectAction != null) {
				ProcessAction(element.OnSelectAction);
			}
			if (element.SelectedAnimation != null) {
				PlayAnimation(element.SelectedAnimation);
				if (element.DeselectedAnimation != null)
					element.DeselectedAnimation.FinishNow();
			}
        }
        protected virtual void OnElementDeselected(D2Element element) {
			element.OnDeselected();
			if (element.OnDeselectAction != null) {
				ProcessAction(element.OnDeselectAction);
			}
			if (element.DeselectedAnimation != null) {
				PlayAnimation(element.DeselectedAnimation);
				if (element.SelectedAnimation != null)
					element.SelectedAnimation.FinishNow();
			}
        }
        public void AddToTraversionList(D2Element element) {
            traversionList.Add(element);
        }
        public void RemoveFromTraversionList(D2Element element) {
            if (selectedItem != -1) {
	            // The hovered item is the selected one, so removing it ends the hover too.
	            if (element == traversionList[selectedItem]) {
	                selectedItem = -1;
	                IsHoveringItem = false;
	            } else
	            if (selectedItem > traversionList.IndexOf(element))
	                selectedItem--;
            }
            traversionList.Remove(element);
        }

        protected virtual void ProcessAction(string action) { }
		
		public virtual void ResetSelectionToDefault() {
			selectedItem = -1;
			IsHoveringItem = false;
		}

        public void CheckOnHover(D2Element element)
        {
        }
    }
}
