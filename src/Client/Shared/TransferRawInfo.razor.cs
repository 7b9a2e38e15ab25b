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
            // TransferId must parse as an int, otherwise int.Parse throws inside the background
            // task.
            var result = await repository.GetTransferRawHistory(int.Parse(TransferId), update);

            content = new MarkupString(result);

            // Because this runs from a background task started by the setter, the render is
            // triggered here.
            StateHasChanged();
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
                // once, and exceptions from the load are not seen by the caller.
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
    }
}
