using Microsoft.AspNetCore.Components;

namespace manager.client.Shared
{
    //Компонент истории счета платежной системы
    public class AccountHistory : ComponentBase
    {
        //Счет платежной системы
        [Parameter]
        public int AccountID { get; set; }
        //История в виде HTML разметки
        MarkupString content { get; set; }
        //Обработчик изменения параметров
        protected override void OnParametersSet()
        {
        }
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // content is never filled, so this always shows the loading text.
            if (string.IsNullOrWhiteSpace(content.Value))
                __builder.AddMarkupContent(0, "<p>Загрузка...</p>");
        }
    }
}
