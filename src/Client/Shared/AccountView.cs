using Microsoft.AspNetCore.Components;
using shared;

namespace manager.client.Shared
{
    //Компонент отображения краткого значения счета платежной системы
    public class AccountView : ComponentBase
    {
        //Счет платежной системы
        [Parameter]
        public PaySysAccount Account { get; set; }
        //Построение дерева компонентов: ссылка на счет с кратким значением
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Account must be set; a null Account throws here.
            __builder.AddContent(0, ObjectLinkExt.HLink(Account.Link, text));
        }

        //Краткое значение счета платежной системы
        string text { get => (string.IsNullOrWhiteSpace(Account.ExtRecord) ? Account.Record : Account.ExtRecord) + " \n    " + (string.IsNullOrWhiteSpace(Account.ExtSubRecord) ? Account.SubRecord : Account.ExtSubRecord); }

    }

}
