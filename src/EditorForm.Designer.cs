namespace IndieEngine
{
    partial class EditorForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.elementsComboBox = new System.Windows.Forms.ComboBox();
            this.elementProperties = new System.Windows.Forms.PropertyGrid();
            this.frameScrollBar = new System.Windows.Forms.HScrollBar();
            this.frameLabel = new System.Windows.Forms.Label();
            this.openFileButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.animationSetsComboBox = new System.Windows.Forms.ComboBox();
            this.openAnimationsButton = new System.Windows.Forms.Button();
            this.saveAnimationsButton = new System.Windows.Forms.Button();
            this.newAnimationSetButton = new System.Windows.Forms.Button();
            this.newAnimationSetNameTextBox = new System.Windows.Forms.TextBox();
            this.animationsComboBox = new System.Windows.Forms.ComboBox();
            this.newAnimationButton = new System.Windows.Forms.Button();
            this.newAnimationNameTextBox = new System.Windows.Forms.TextBox();
            this.animationPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.animationSetMembersComboBox = new System.Windows.Forms.ComboBox();
            this.playAnimationSetButton = new System.Windows.Forms.Button();
            this.positionKeyXText = new System.Windows.Forms.TextBox();
            this.rotationKeyText = new System.Windows.Forms.TextBox();
            this.positionLabel = new System.Windows.Forms.Label();
            this.rotationLabel = new System.Windows.Forms.Label();
            this.scaleLabel = new System.Windows.Forms.Label();
            this.colorLabel = new System.Windows.Forms.Label();
            this.alphaLabel = new System.Windows.Forms.Label();
            this.positionKeyYText = new System.Windows.Forms.TextBox();
            this.positionKeyZText = new System.Windows.Forms.TextBox();
            this.deleteKeyButton = new System.Windows.Forms.Button();
            this.newD2GameObjectButton = new System.Windows.Forms.Button();
            this.newD2ImageButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.loadBackgroundButton = new System.Windows.Forms.Button();
            this.clearSceneButton = new System.Windows.Forms.Button();
            this.newAnimationsFileButton = new System.Windows.Forms.Button();
            this.editD2ComponentButton = new System.Windows.Forms.Button();
            this.newD2GroupButton = new System.Windows.Forms.Button();
            this.newD2TextButton = new System.Windows.Forms.Button();
            this.alphaKeyText = new System.Windows.Forms.TextBox();
            this.deleteAnimationButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // elementsComboBox
            // 
            this.elementsComboBox.FormattingEnabled = true;
            this.elementsComboBox.Location = new System.Drawing.Point(12, 12);
            this.elementsComboBox.Name = "elementsComboBox";
            this.elementsComboBox.Size = new System.Drawing.Size(177, 21);
            this.elementsComboBox.TabIndex = 1;
            this.elementsComboBox.SelectedIndexChanged += new System.EventHandler(this.elementsComboBox_SelectedIndexChanged);
            // 
            // elementProperties
            // 
            this.elementProperties.Location = new System.Drawing.Point(12, 53);
            this.elementProperties.Name = "elementProperties";
            this.elementProperties.Size = new System.Drawing.Size(384, 335);
            this.elementProperties.TabIndex = 2;
            this.elementProperties.ToolbarVisible = false;
            // 
            // frameScrollBar
            // 
            this.frameScrollBar.Location = new System.Drawing.Point(12, 744);
            this.frameScrollBar.Name = "frameScrollBar";
            this.frameScrollBar.Size = new System.Drawing.Size(384, 17);
            this.frameScrollBar.TabIndex = 29;
            this.frameScrollBar.TabStop = true;
            this.frameScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.frameScrollBar_Scroll);
            // 
            // frameLabel
            // 
            this.frameLabel.AutoSize = true;
            this.frameLabel.Location = new System.Drawing.Point(15, 719);
            this.frameLabel.Name = "frameLabel";
            this.frameLabel.Size = new System.Drawing.Size(42, 13);
            this.frameLabel.TabIndex = 5;
            this.frameLabel.Text = "Time: 0";
            // 
            // openFileButton
            // 
            this.openFileButton.Location = new System.Drawing.Point(421, 10);
            this.openFileButton.Name = "openFileButton";
            this.openFileButton.Size = new System.Drawing.Size(145, 23);
            this.openFileButton.TabIndex = 6;
            this.openFileButton.Text = "Open D2GameObject file...";
            this.openFileButton.UseVisualStyleBackColor = true;
            this.openFileButton.Click += new System.EventHandler(this.openFileButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(421, 39);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(145, 22);
            this.saveButton.TabIndex = 7;
            this.saveButton.Text = "Save D2GameObject file";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // animationSetsComboBox
            // 
            this.animationSetsComboBox.FormattingEnabled = true;
            this.animationSetsComboBox.Location = new System.Drawing.Point(12, 411);
            this.animationSetsComboBox.Name = "animationSetsComboBox";
            this.animationSetsComboBox.Size = new System.Drawing.Size(185, 21);
            this.animationSetsComboBox.TabIndex = 9;
            this.animationSetsComboBox.SelectedIndexChanged += new System.EventHandler(this.animationSetsComboBox_SelectedIndexChanged);
            // 
            // openAnimationsButton
            // 
            this.openAnimationsButton.Location = new System.Drawing.Point(421, 409);
            this.openAnimationsButton.Name = "openAnimationsButton";
            this.openAnimationsButton.Size = new System.Drawing.Size(145, 23);
            this.openAnimationsButton.TabIndex = 10;
            this.openAnimationsButton.Text = "Open animations file...";
            this.openAnimationsButton.UseVisualStyleBackColor = true;
            this.openAnimationsButton.Click += new System.EventHandler(this.openAnimationsButton_Click);
            // 
            // saveAnimationsButton
            // 
            this.saveAnimationsButton.Location = new System.Drawing.Point(421, 436);
            this.saveAnimationsButton.Name = "saveAnimationsButton";
            this.saveAnimationsButton.Size = new System.Drawing.Size(144, 23);
            this.saveAnimationsButton.TabIndex = 11;
            this.saveAnimationsButton.Text = "Save animations file";
            this.saveAnimationsButton.UseVisualStyleBackColor = true;
            this.saveAnimationsButton.Click += new System.EventHandler(this.saveAnimationsButton_Click);
            // 
            // newAnimationSetButton
            // 
            this.newAnimationSetButton.Location = new System.Drawing.Point(220, 409);
            this.newAnimationSetButton.Name = "newAnimationSetButton";
            this.newAnimationSetButton.Size = new System.Drawing.Size(145, 21);
            this.newAnimationSetButton.TabIndex = 12;
            this.newAnimationSetButton.Text = "New animation set";
            this.newAnimationSetButton.UseVisualStyleBackColor = true;
            this.newAnimationSetButton.Click += new System.EventHandler(this.newAnimationSetButton_Click);
            // 
            // newAnimationSetNameTextBox
            // 
            this.newAnimationSetNameTextBox.Location = new System.Drawing.Point(220, 436);
            this.newAnimationSetNameTextBox.Name = "newAnimationSetNameTextBox";
            this.newAnimationSetNameTextBox.Size = new System.Drawing.Size(143, 20);
            this.newAnimationSetNameTextBox.TabIndex = 13;
            // 
            // animationsComboBox
            // 
            this.animationsComboBox.FormattingEnabled = true;
            this.animationsComboBox.Location = new System.Drawing.Point(18, 510);
            this.animationsComboBox.Name = "animationsComboBox";
            this.animationsComboBox.Size = new System.Drawing.Size(178, 21);
            this.animationsComboBox.TabIndex = 14;
            this.animationsComboBox.SelectedIndexChanged += new System.EventHandler(this.animationsComboBox_SelectedIndexChanged);
            // 
            // newAnimationButton
            // 
            this.newAnimationButton.Location = new System.Drawing.Point(220, 509);
            this.newAnimationButton.Name = "newAnimationButton";
            this.newAnimationButton.Size = new System.Drawing.Size(145, 22);
            this.newAnimationButton.TabIndex = 15;
            this.newAnimationButton.Text = "New animation";
            this.newAnimationButton.UseVisualStyleBackColor = true;
            this.newAnimationButton.Click += new System.EventHandler(this.newAnimationButton_Click);
            // 
            // newAnimationNameTextBox
            // 
            this.newAnimationNameTextBox.Location = new System.Drawing.Point(220, 539);
            this.newAnimationNameTextBox.Name = "newAnimationNameTextBox";
            this.newAnimationNameTextBox.Size = new System.Drawing.Size(144, 20);
            this.newAnimationNameTextBox.TabIndex = 16;
            // 
            // animationPropertyGrid
            // 
            this.animationPropertyGrid.Location = new System.Drawing.Point(18, 565);
            this.animationPropertyGrid.Name = "animationPropertyGrid";
            this.animationPropertyGrid.Size = new System.Drawing.Size(361, 139);
            this.animationPropertyGrid.TabIndex = 17;
            this.animationPropertyGrid.ToolbarVisible = false;
            // 
            // animationSetMembersComboBox
            // 
            this.animationSetMembersComboBox.FormattingEnabled = true;
            this.animationSetMembersComboBox.Location = new System.Drawing.Point(12, 435);
            this.animationSetMembersComboBox.Name = "animationSetMembersComboBox";
            this.animationSetMembersComboBox.Size = new System.Drawing.Size(185, 21);
            this.animationSetMembersComboBox.TabIndex = 18;
            // 
            // playAnimationSetButton
            // 
            this.playAnimationSetButton.Location = new System.Drawing.Point(220, 462);
            this.playAnimationSetButton.Name = "playAnimationSetButton";
            this.playAnimationSetButton.Size = new System.Drawing.Size(142, 23);
            this.playAnimationSetButton.TabIndex = 19;
            this.playAnimationSetButton.Text = "Play animation set";
            this.playAnimationSetButton.UseVisualStyleBackColor = true;
            this.playAnimationSetButton.Click += new System.EventHandler(this.playAnimationSetButton_Click);
            // 
            // positionKeyXText
            // 
            this.positionKeyXText.Location = new System.Drawing.Point(451, 564);
            this.positionKeyXText.Name = "positionKeyXText";
            this.positionKeyXText.Size = new System.Drawing.Size(35, 20);
            this.positionKeyXText.TabIndex = 30;
            this.positionKeyXText.TextChanged += new System.EventHandler(this.positionKeyXText_TextChanged);
            // 
            // rotationKeyText
            // 
            this.rotationKeyText.Location = new System.Drawing.Point(451, 590);
            this.rotationKeyText.Name = "rotationKeyText";
            this.rotationKeyText.Size = new System.Drawing.Size(35, 20);
            this.rotationKeyText.TabIndex = 33;
            this.rotationKeyText.TextChanged += new System.EventHandler(this.rotationKeyText_TextChanged);
            // 
            // positionLabel
            // 
            this.positionLabel.AutoSize = true;
            this.positionLabel.Location = new System.Drawing.Point(398, 567);
            this.positionLabel.Name = "positionLabel";
            this.positionLabel.Size = new System.Drawing.Size(44, 13);
            this.positionLabel.TabIndex = 25;
            this.positionLabel.Text = "Position";
            // 
            // rotationLabel
            // 
            this.rotationLabel.AutoSize = true;
            this.rotationLabel.Location = new System.Drawing.Point(398, 593);
            this.rotationLabel.Name = "rotationLabel";
            this.rotationLabel.Size = new System.Drawing.Size(47, 13);
            this.rotationLabel.TabIndex = 26;
            this.rotationLabel.Text = "Rotation";
            // 
            // scaleLabel
            // 
            this.scaleLabel.AutoSize = true;
            this.scaleLabel.Location = new System.Drawing.Point(398, 619);
            this.scaleLabel.Name = "scaleLabel";
            this.scaleLabel.Size = new System.Drawing.Size(34, 13);
            this.scaleLabel.TabIndex = 27;
            this.scaleLabel.Text = "Scale";
            // 
            // colorLabel
            // 
            this.colorLabel.AutoSize = true;
            this.colorLabel.Location = new System.Drawing.Point(398, 645);
            this.colorLabel.Name = "colorLabel";
            this.colorLabel.Size = new System.Drawing.Size(31, 13);
            this.colorLabel.TabIndex = 28;
            this.colorLabel.Text = "Color";
            // 
            // alphaLabel
            // 
            this.alphaLabel.AutoSize = true;
            this.alphaLabel.Location = new System.Drawing.Point(398, 671);
            this.alphaLabel.Name = "alphaLabel";
            this.alphaLabel.Size = new System.Drawing.Size(34, 13);
            this.alphaLabel.TabIndex = 0;
            this.alphaLabel.Text = "Alpha";
            // 
            // positionKeyYText
            // 
            this.positionKeyYText.Location = new System.Drawing.Point(492, 564);
            this.positionKeyYText.Name = "positionKeyYText";
            this.positionKeyYText.Size = new System.Drawing.Size(35, 20);
            this.positionKeyYText.TabIndex = 31;
            this.positionKeyYText.TextChanged += new System.EventHandler(this.positionKeyYText_TextChanged);
            // 
            // positionKeyZText
            // 
            this.positionKeyZText.Location = new System.Drawing.Point(533, 564);
            this.positionKeyZText.Name = "positionKeyZText";
            this.positionKeyZText.Size = new System.Drawing.Size(35, 20);
            this.positionKeyZText.TabIndex = 32;
            this.positionKeyZText.TextChanged += new System.EventHandler(this.positionKeyZText_TextChanged);
            // 
            // deleteKeyButton
            // 
            this.deleteKeyButton.Location = new System.Drawing.Point(401, 696);
            this.deleteKeyButton.Name = "deleteKeyButton";
            this.deleteKeyButton.Size = new System.Drawing.Size(126, 23);
            this.deleteKeyButton.TabIndex = 0;
            this.deleteKeyButton.Text = "Delete key";
            this.deleteKeyButton.UseVisualStyleBackColor = true;
            this.deleteKeyButton.Click += new System.EventHandler(this.deleteKeyButton_Click);
            // 
            // newD2GameObjectButton
            // 
            this.newD2GameObjectButton.Location = new System.Drawing.Point(421, 68);
            this.newD2GameObjectButton.Name = "newD2GameObjectButton";
            this.newD2GameObjectButton.Size = new System.Drawing.Size(145, 22);
            this.newD2GameObjectButton.TabIndex = 0;
            this.newD2GameObjectButton.Text = "New D2GameObject file...";
            this.newD2GameObjectButton.UseVisualStyleBackColor = true;
            this.newD2GameObjectButton.Click += new System.EventHandler(this.newD2GameObjectButton_Click);
            // 
            // newD2ImageButton
            // 
            this.newD2ImageButton.Location = new System.Drawing.Point(421, 96);
            this.newD2ImageButton.Name = "newD2ImageButton";
            this.newD2ImageButton.Size = new System.Drawing.Size(145, 23);
            this.newD2ImageButton.TabIndex = 34;
            this.newD2ImageButton.Text = "New D2Image...";
            this.newD2ImageButton.UseVisualStyleBackColor = true;
            this.newD2ImageButton.Click += new System.EventHandler(this.newD2ImageButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.Location = new System.Drawing.Point(421, 178);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(145, 23);
            this.deleteButton.TabIndex = 35;
            this.deleteButton.Text = "Delete selected item";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // loadBackgroundButton
            // 
            this.loadBackgroundButton.Location = new System.Drawing.Point(421, 205);
            this.loadBackgroundButton.Name = "loadBackgroundButton";
            this.loadBackgroundButton.Size = new System.Drawing.Size(145, 24);
            this.loadBackgroundButton.TabIndex = 36;
            this.loadBackgroundButton.Text = "Load background...";
            this.loadBackgroundButton.UseVisualStyleBackColor = true;
            this.loadBackgroundButton.Click += new System.EventHandler(this.loadBackgroundButton_Click);
            // 
            // clearSceneButton
            // 
            this.clearSceneButton.Location = new System.Drawing.Point(421, 235);
            this.clearSceneButton.Name = "clearSceneButton";
            this.clearSceneButton.Size = new System.Drawing.Size(147, 23);
            this.clearSceneButton.TabIndex = 37;
            this.clearSceneButton.Text = "Clear scene";
            this.clearSceneButton.UseVisualStyleBackColor = true;
            this.clearSceneButton.Click += new System.EventHandler(this.clearSceneButton_Click);
            // 
            // newAnimationsFileButton
            // 
            this.newAnimationsFileButton.Location = new System.Drawing.Point(421, 462);
            this.newAnimationsFileButton.Name = "newAnimationsFileButton";
            this.newAnimationsFileButton.Size = new System.Drawing.Size(144, 23);
            this.newAnimationsFileButton.TabIndex = 0;
            this.newAnimationsFileButton.Text = "New animations file...";
            this.newAnimationsFileButton.UseVisualStyleBackColor = true;
            this.newAnimationsFileButton.Click += new System.EventHandler(this.newAnimationsFileButton_Click);
            // 
            // editD2ComponentButton
            // 
            this.editD2ComponentButton.Location = new System.Drawing.Point(421, 264);
            this.editD2ComponentButton.Name = "editD2ComponentButton";
            this.editD2ComponentButton.Size = new System.Drawing.Size(145, 22);
            this.editD2ComponentButton.TabIndex = 39;
            this.editD2ComponentButton.Text = "Edit D2Component";
            this.editD2ComponentButton.UseVisualStyleBackColor = true;
            this.editD2ComponentButton.Click += new System.EventHandler(this.editD2ComponentButton_Click);
            // 
            // newD2GroupButton
            // 
            this.newD2GroupButton.Location = new System.Drawing.Point(421, 124);
            this.newD2GroupButton.Name = "newD2GroupButton";
            this.newD2GroupButton.Size = new System.Drawing.Size(144, 22);
            this.newD2GroupButton.TabIndex = 40;
            this.newD2GroupButton.Tag = "";
            this.newD2GroupButton.Text = "New D2Group...";
            this.newD2GroupButton.UseVisualStyleBackColor = true;
            this.newD2GroupButton.Click += new System.EventHandler(this.newD2GroupButton_Click);
            // 
            // newD2TextButton
            // 
            this.newD2TextButton.Location = new System.Drawing.Point(421, 151);
            this.newD2TextButton.Name = "newD2TextButton";
            this.newD2TextButton.Size = new System.Drawing.Size(144, 21);
            this.newD2TextButton.TabIndex = 41;
            this.newD2TextButton.Text = "New D2Text...";
            this.newD2TextButton.UseVisualStyleBackColor = true;
            this.newD2TextButton.Click += new System.EventHandler(this.newD2TextButton_Click);
            // 
            // alphaKeyText
            // 
            this.alphaKeyText.Location = new System.Drawing.Point(451, 668);
            this.alphaKeyText.Name = "alphaKeyText";
            this.alphaKeyText.Size = new System.Drawing.Size(35, 20);
            this.alphaKeyText.TabIndex = 42;
            this.alphaKeyText.TextChanged += new System.EventHandler(this.alphaKeyText_TextChanged);
            // 
            // deleteAnimationButton
            // 
            this.deleteAnimationButton.Location = new System.Drawing.Point(424, 509);
            this.deleteAnimationButton.Name = "deleteAnimationButton";
            this.deleteAnimationButton.Size = new System.Drawing.Size(140, 21);
            this.deleteAnimationButton.TabIndex = 43;
            this.deleteAnimationButton.Text = "Delete animation";
            this.deleteAnimationButton.UseVisualStyleBackColor = true;
            this.deleteAnimationButton.Click += new System.EventHandler(this.deleteAnimationButton_Click);
            // 
            // EditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(578, 770);
            this.Controls.Add(this.deleteAnimationButton);
            this.Controls.Add(this.alphaKeyText);
            this.Controls.Add(this.newD2TextButton);
            this.Controls.Add(this.newD2GroupButton);
            this.Controls.Add(this.editD2ComponentButton);
            this.Controls.Add(this.newAnimationsFileButton);
            this.Controls.Add(this.clearSceneButton);
            this.Controls.Add(this.loadBackgroundButton);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.newD2ImageButton);
            this.Controls.Add(this.newD2GameObjectButton);
            this.Controls.Add(this.deleteKeyButton);
            this.Controls.Add(this.positionKeyZText);
            this.Controls.Add(this.positionKeyYText);
            this.Controls.Add(this.alphaLabel);
            this.Controls.Add(this.colorLabel);
            this.Controls.Add(this.scaleLabel);
            this.Controls.Add(this.rotationLabel);
            this.Controls.Add(this.positionLabel);
            this.Controls.Add(this.rotationKeyText);
            this.Controls.Add(this.positionKeyXText);
            this.Controls.Add(this.playAnimationSetButton);
            this.Controls.Add(this.animationSetMembersComboBox);
            this.Controls.Add(this.animationPropertyGrid);
            this.Controls.Add(this.newAnimationNameTextBox);
            this.Controls.Add(this.newAnimationButton);
            this.Controls.Add(this.animationsComboBox);
            this.Controls.Add(this.newAnimationSetNameTextBox);
            this.Controls.Add(this.newAnimationSetButton);
            this.Controls.Add(this.saveAnimationsButton);
            this.Controls.Add(this.openAnimationsButton);
            this.Controls.Add(this.animationSetsComboBox);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.openFileButton);
            this.Controls.Add(this.frameLabel);
            this.Controls.Add(this.frameScrollBar);
            this.Controls.Add(this.elementProperties);
            this.Controls.Add(this.elementsComboBox);
            this.Name = "EditorForm";
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.Text = "Editor";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ComboBox elementsComboBox;
        private System.Windows.Forms.PropertyGrid elementProperties;
        private System.Windows.Forms.HScrollBar frameScrollBar;
        private System.Windows.Forms.Label frameLabel;
        private System.Windows.Forms.Button openFileButton;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.ComboBox animationSetsComboBox;
        private System.Windows.Forms.Button openAnimationsButton;
        private System.Windows.Forms.Button saveAnimationsButton;
        private System.Windows.Forms.Button newAnimationSetButton;
        private System.Windows.Forms.TextBox newAnimationSetNameTextBox;
        private System.Windows.Forms.ComboBox animationsComboBox;
        private System.Windows.Forms.Button newAnimationButton;
        private System.Windows.Forms.TextBox newAnimationNameTextBox;
        private System.Windows.Forms.PropertyGrid animationPropertyGrid;
        private System.Windows.Forms.ComboBox animationSetMembersComboBox;
        private System.Windows.Forms.Button playAnimationSetButton;
        private System.Windows.Forms.TextBox positionKeyXText;
        private System.Windows.Forms.TextBox rotationKeyText;
        private System.Windows.Forms.Label positionLabel;
        private System.Windows.Forms.Label rotationLabel;
        private System.Windows.Forms.Label scaleLabel;
        private System.Windows.Forms.Label colorLabel;
        private System.Windows.Forms.Label alphaLabel;
        private System.Windows.Forms.TextBox positionKeyYText;
        private System.Windows.Forms.TextBox positionKeyZText;
        private System.Windows.Forms.Button deleteKeyButton;
        private System.Windows.Forms.Button newD2GameObjectButton;
        private System.Windows.Forms.Button newD2ImageButton;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Button loadBackgroundButton;
        private System.Windows.Forms.Button clearSceneButton;
        private System.Windows.Forms.Button newAnimationsFileButton;
        private System.Windows.Forms.Button editD2ComponentButton;
        private System.Windows.Forms.Button newD2GroupButton;
        private System.Windows.Forms.Button newD2TextButton;
        private System.Windows.Forms.TextBox alphaKeyText;
        private System.Windows.Forms.Button deleteAnimationButton;
    }
}
