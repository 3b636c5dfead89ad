/*
 * Base for preview controllers. It binds one skill with a preview to a lazily created view model.
 * The public methods set the skill's file input, preview size or parameter model, and most of them
 * await the skill's PreparePreview or PreviewSync. After a sync, subclasses copy the skill's
 * output into the model in SetModelFromSkill. The last parameter model is kept, so later file
 * changes or resizes can be previewed again with the same settings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Valbera.Integration;
using Valbera.Integration.Preview;
using Valbera.UI.Previews;

namespace Valbera.Plugins.Manifests.Previews
{
    public abstract class PreviewController<TSkill, TModel> : IPreviewController
                                                              where TSkill : ISkillWithPreview
                                                              where TModel : UIPreviewViewModel
    {
        private TModel _model;
        /// <summary>
        /// This holds the last parameter model. It stays null until UpdatePreviewAsync(model,
        /// token) or the two-argument SetCurrentFileInputAsync sets it, and the parameterless
        /// UpdatePreviewAsync reuses it.
        /// </summary>
        protected ParameterModel _parameterModel;

        protected abstract TModel CreateModel();
        protected abstract void SetModelFromSkill();

        protected TSkill Skill { get; }

        /// <summary>
        /// The model is built on first access and filled from the skill. _model is assigned before
        /// SetModelFromSkill runs, so when a subclass reads Model inside it, it gets the new
        /// instance and does not build another.
        /// </summary>
        protected TModel Model
        {
            get
            {
                if (_model == null)
                {
                    _model = CreateModel();
                    SetModelFromSkill();
                }
                return _model;
            }
        }

        protected PreviewController(TSkill skill)
        {
            Skill = skill;
        }

        public virtual async Task Initialize(FileInput fileInput, double width, double height)
        {
            Skill.CurrentFileInput = fileInput;

            if (Skill.PreviewSize == null) { Skill.PreviewSize = new Size(); }
            Skill.PreviewSize.Width  = width;
            Skill.PreviewSize.Height = height;

            // A zero size becomes 1.0. For example, 0 by 300 is stored as 1.0 by 300.
            if (Skill.PreviewSize.Width  == 0) { Skill.PreviewSize.Width  = 1.0; }
            if (Skill.PreviewSize.Height == 0) { Skill.PreviewSize.Height = 1.0; }

            // The preview is prepared only after the file input and size are set, so
            // PreparePreview sees both.
            await Skill.PreparePreview().ConfigureAwait(false);
        }

        UIPreviewViewModel IPreviewController.Model
        {
            get
            {
                return Model;
            }
        }

        /// <summary>
        /// The skill syncs with the stored parameter model before the view model is refreshed from
        /// the skill's result.
        /// </summary>
        protected async Task UpdatePreviewAsync()
        {
            await Skill.PreviewSync(_parameterModel).ConfigureAwait(false);
            SetModelFromSkill();
        }

        public async Task UpdatePreviewAsync(ParameterModel model, CancellationToken token)
        {
            // Cancellation is checked once, before any work. A call that is already cancelled does
            // not even store the new parameter model.
            if (token.IsCancellationRequested)
            {
                return;
            }

            this._parameterModel = model;
            await UpdatePreviewAsync().ConfigureAwait(false);
        }

        public async Task SetCurrentFileInputAsync(FileInput fileInput)
        {
            Skill.CurrentFileInput = fileInput;
            await Skill.PreparePreview().ConfigureAwait(false);
            // PreparePreview must finish before the sync, so the preview is rebuilt for the new
            // file with the previously stored parameter model.
            await UpdatePreviewAsync()  .ConfigureAwait(false);
        }

        public async Task SetCurrentFileInputAsync(FileInput fileInput, ParameterModel model)
        {
            Skill.CurrentFileInput = fileInput;
            _parameterModel        = model;
            await Skill.PreparePreview().ConfigureAwait(false);
            await UpdatePreviewAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// This only records the size, assigned on a pool thread. It does not render the preview
        /// again, and ImagePreviewController overrides it to do that.
        /// </summary>
        public virtual async Task SetPreviewSizeAsync(double width, double height)
        {
            if (Skill.PreviewSize == null) { Skill.PreviewSize = new Size(); }
            await Task.Run(() =>
            {
                Skill.PreviewSize.Width  = width;
                Skill.PreviewSize.Height = height;
            }).ConfigureAwait(false);
        }
    }
}
