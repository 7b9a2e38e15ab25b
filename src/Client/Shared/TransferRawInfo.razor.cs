using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using templates;

namespace manager.client.Shared
{
    #pragma warning disable 1591
    /// <summary>
    /// Детальный просмотр СЫРОГО трансфера
    /// </summary>
    public partial class TransferRawInfo : ComponentBase
    {
        // Разметка: загрузка или содержимое
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A failed load shows its error instead of the loading indicator.
            if (error != null)
            {
                builder.OpenComponent<ResultView>(2);
                builder.AddComponentParameter(3, "Result", error);
                builder.CloseComponent();
                return;
            }

            // An empty or whitespace content shows the loading indicator, so clearing TransferId
            // brings the spinner back.
            if (string.IsNullOrWhiteSpace(content.Value))
            {
                builder.OpenComponent<Loading>(0);
                builder.CloseComponent();
                return;
            }

            builder.AddContent(1, content);
        }

        /// <summary>
        /// Загрузка ТРАНЗАКЦИИ
        /// </summary>
        /// <param name="update">
        /// TRUE - заново, FALSE - из кэша</param>
        public async Task LoadContent(bool update = false)
        {
            // A TransferId that does not parse as an int, or a failed request, is kept in error
            // and shown in place of the content.
            try
            {
                var result = await repository.GetTransferRawHistory(int.Parse(TransferId), update);

                content = new MarkupString(result);
                error = null;
            }
            catch (Exception e)
            {
                error = new Result(e);
            }

            // Because this runs from a background task started by the setter, the render is
            // triggered here, on the renderer's dispatcher.
            await InvokeAsync(StateHasChanged);
        }
        [Inject]
        private IManagerRepository repository { get; set; }

        /// <summary>
        /// Идентификатор трансфера
        /// </summary>
        public string TransferId
        {
            get => transferId;
            set
            {
                transferId = value;

                // A non-empty value starts the load without awaiting it, so the setter returns at
                // once; LoadContent shows its own errors.
                if (string.IsNullOrWhiteSpace(value))
                    content = new MarkupString("");
                else
                    Task.Factory.StartNew(async () => await LoadContent());
            }
        }

        /// <summary>
        /// Идентификатор просматриваемого трансфера
        /// </summary>
        protected string transferId = null;
        /// <summary>
        /// Контент, который нужно загрузить в диалоге 
        /// </summary>
        protected MarkupString content { get; set; }
        /// <summary>
        /// Ошибка последней загрузки
        /// </summary>
        protected Result error { get; set; }
    }
}
