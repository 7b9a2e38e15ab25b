/*
 * Popup editor for browsing, creating, editing, deleting and linking tags on the object passed in
 * Linked. Open loads the tags for the object's type from the injected repository, pairs each tag
 * with the object's existing link if it has one, and then shows the popup; Close only hides it.
 * Clicking a row sets selected, and the right-hand card shows it: the short and full text change
 * the tag in memory until Save, while the description field writes to the link at once. Checkbox
 * clicks link or unlink the tag and keep Linked.Tags in step, and any repository result with a
 * nonzero Code is written to the console.
 */
using manager.client;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace manager.client.Shared
{
    public class TagsEdit : ComponentBase
    {


        /// <summary>
        /// Rows shown in the list. It is null until the first successful load, and each reload
        /// replaces it with new items, so references kept from earlier, such as selected, are no
        /// longer members of it.
        /// </summary>
        private List<TagLinkItem> Tags;

        /// <summary>
        /// Item whose details fill the editing card. A tag made by createTag (ID 0) exists only
        /// here until it is saved, and the list highlights rows by matching Tag ID, not by
        /// reference.
        /// </summary>
        private TagLinkItem selected;

        /// <summary>
        /// Bound two-way to the popup's Visible, so closing the popup from its own UI also clears
        /// this flag.
        /// </summary>
        private bool visible = false;

        // загрузка тегов
        private async Task loadTags()
        {
            // Without a linked object the list is requested for ObjectLinkTypes.None.
            var res = await repository.TagList((Linked != null) ? Linked.TypeId : ObjectLinkTypes.None);
            // On failure Tags keeps its previous contents and no re-render is requested.
            if (res.Code != 0)
            {
                Console.WriteLine($"load tags error {res.Code} {res.Description}");
                return;
            }
            Tags = new List<TagLinkItem>();
            foreach (var tag in res.Value)
            {
                // ссылка на тег берется из связанного объекта
                var item = new TagLinkItem() { Tag = tag };
                Tags.Add(item);
                if (Linked?.Tags?.Count > 0)
                {
                    // SingleOrDefault gives null when the object has no link to this tag and
                    // throws if it has more than one, so each tag is expected to be linked at most
                    // once.
                    item.Link = Linked.Tags.SingleOrDefault(t => t.TagID == tag.ID);
                }
                // Checked starts equal to whether a link exists; onChangeLink uses this pairing to
                // choose between link and unlink.
                item.Checked = (item.Link != null);
            }
            // Open, deleteTag and saveTag all reload through here, so this one render request
            // covers all three.
            StateHasChanged();
        }

        /// <summary>
        /// The list loads before the popup is shown, so the popup opens with fresh data. If loading
        /// fails, it still opens with the previous list.
        /// </summary>
        public async Task Open()
        {
            await loadTags();
            visible = true;
            StateHasChanged();
        }

        /// <summary>
        /// Only hides the popup. Tags and selected are kept, and the next Open reloads the list.
        /// </summary>
        public async Task Close()
        {
            visible = false;
            StateHasChanged();
        }

        // создание тега
        private async Task createTag()
        {
            // The new tag starts with ID 0 and the linked object's type. It is not added to Tags,
            // so it shows only in the card until saveTag stores it. Linked must be set.
            selected = new TagLinkItem() { Tag = new Tag() {  Type = Linked.TypeId } };
            StateHasChanged();
        }

        /// <summary>
        /// No StateHasChanged is needed here, because an event callback created with this component
        /// as receiver re-renders it after the handler runs.
        /// </summary>
        private void select(TagLinkItem item)
        {
            selected = item;
        }

        // удаление тега
        private async Task deleteTag()
        {
            // A linked tag is unlinked from the object first, and then the tag itself is deleted.
            if (selected.Link != null)
            {
                // удаляем ссылку на объект
                await repository.TagUnlink(selected.Link);
            }
            // удаляем тег
            var res = await repository.TagDelete(selected.Tag.ID);
            // After a successful delete the list is reloaded, so the deleted row disappears.
            if (res.Code == 0)
            {
                await loadTags();
            }
            else
            {
                Console.WriteLine($"delete tag error {res.Code} {res.Description}");
            }
        }

        // изменение тега
        private string desc
        {
            get
            {
                // Empty text when nothing is selected or the selected tag has no link.
                return selected?.Link?.Description ?? "";
            }
            set
            {
                // Without a link there is nowhere to store a description, so the value is dropped.
                // The field is rendered only when a link exists.
                if (selected?.Link == null)
                {
                    return;
                }
                selected.Link.Description = value;
                // Описание изменяется сразу
                _ = Task.Factory.StartNew(async () => 
                {
                    // The setter does not wait for this call. TagLink is sent the same link object
                    // that now holds the new description.
                    var res = await repository.TagLink(selected.Link);
                    if (res.Code != 0)
                    {
                        Console.WriteLine($"descChange error {res.Code} {res.Description}");
                    };
                    // Re-render once the save finishes, because the setter has already returned by
                    // then.
                    StateHasChanged();
                });
                
            }
        }

        private async Task saveTag()
        {
            // Changes to the tag's short and full text reach the server only here.
            var res = await repository.TagSave(selected.Tag);
            if (res.Code == 0)
            {
                // The stored tag replaces the edited one, so a second Save updates it instead of
                // creating another. Reload picks up the new ID of a created tag, so its checkbox
                // becomes usable.
                selected.Tag = res.Value;
                await loadTags();
            }
            else
            {
                Console.WriteLine($"save tag error {res.Code} {res.Description}");
            }
        }

        // переключение состояния привязки тега к объекту
        private async Task onChangeLink(TagLinkItem item)
        {
            // The click changes no state for an unsaved tag, because without an ID it cannot be
            // linked.
            if (item.Tag.ID != 0) // еще не созданный тэг не привязывается
            {
                // Both branches test Checked and Link together. An item where the two disagree
                // matches neither branch and is left as it is.
                if (!item.Checked && item.Link == null) // тег не был привязан
                {
                    // привязываем к объекту
                    item.Checked = true;
                    // A link ties the tag ID to the object's string ID and type.
                    item.Link = new TagObject() { LinkId = Linked.StringID, LinkType = Linked.TypeId, TagID = item.Tag.ID };

                    var res = await repository.TagLink(item.Link); // link переприсвоен - теперь с ID
                    if (res.Code == 0)
                    {
                        // The returned link replaces the local one so it carries the server ID
                        // that TagUnlink and description updates need. The object's own list
                        // gets it too, so the next load shows the tag as linked.
                        item.Link = res.Value;
                        Linked.Tags ??= new List<TagObject>();
                        Linked.Tags.Add(item.Link);
                    }
                    else
                    {
                        item.Checked = false; // отменяем связку
                        Console.WriteLine($"link tag error {res.Code} {res.Description}");
                    }
                }
                else if (item.Checked && item.Link != null)
                {
                    //удаляем ссылку на объект
                    item.Checked = false;

                    // Unlinking uses the link held in item.Link, which carries the server ID.
                    var res = await repository.TagUnlink(item.Link);
                    if (res.Code == 0)
                    {
                        // Removal by reference works because item.Link is the same instance that
                        // is in Linked.Tags, whether it was added during linking or found there by
                        // loadTags.
                        Linked.Tags?.Remove(item.Link);
                        item.Link = null;
                    }
                    else
                    {
                        Console.WriteLine($"unlink tag error {res.Code} {res.Description}");
                        item.Checked = true; // была ошибка - возвращаем
                    }
                }
            }
            // Re-render in every case so the checkbox matches Checked again.
            StateHasChanged();
        }

        /// <summary>
        /// Object whose tags are edited. Its TypeId scopes the tag list, its StringID and TypeId
        /// form new links, and linking and unlinking change its Tags list in place.
        /// </summary>
        [Parameter]
        public ILinkedObject Linked { get; set; }      

        protected override async Task OnParametersSetAsync()
        {
        }

        /// <summary>
        /// Two columns inside a DxPopup. On the left is a scrolling list of every tag with a link
        /// checkbox and its Full text. On the right are the selected tag's short and full text, the
        /// Create, Delete and Save buttons, and the link description when the selected tag is
        /// linked.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DxPopup>(0);
            __builder.AddComponentParameter(1, "HeaderText", "Редактирование тэгов");
            __builder.AddComponentParameter(2, "CssClass", "big-popup");
            __builder.AddComponentParameter(3, "Visible", visible);
            // Lets the popup write its visibility back into visible when it closes itself.
            __builder.AddComponentParameter(4, "VisibleChanged", EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => this.visible = __value, this.visible)));
            __builder.AddAttribute(5, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>) (popupContext => __builder2 =>
            {
                __builder2.OpenElement(6, "div");
                __builder2.AddAttribute(7, "class", "d-flex align-items-stretch");
                __builder2.OpenElement(8, "div");
                __builder2.AddAttribute(9, "class", "d-flex flex-fill flex-column mr-3");
                __builder2.AddAttribute(10, "style", "height:560px;overflow:auto");
                __builder2.OpenElement(11, "ul");
                __builder2.AddAttribute(12, "class", "list-group list-group-flush");
                // Собственно список тэгов, облепленный классами, в том числе и того, который сейчас выделен за счет сравнения ID
                if (Tags?.Count > 0)
                {
                    foreach (var tag in Tags)
                    {
                        __builder2.OpenElement(13, "li");
                        // Rows are highlighted by ID rather than by reference, so the highlight
                        // survives a reload that replaces every item.
                        __builder2.AddAttribute(14, "class", "list-group-item d-flex lh-condensed tag-edit-line " + (((tag.Tag?.ID == selected?.Tag?.ID) ? "selected" : "")));
                        __builder2.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => select(tag)));
                        __builder2.OpenElement(16, "div");
                        __builder2.AddAttribute(17, "class", "mr-3");
                        __builder2.OpenElement(18, "input");
                        __builder2.AddAttribute(19, "type", "checkbox");
                        __builder2.AddAttribute(20, "checked", tag.Checked);
                        // The checkbox calls onChangeLink instead of binding checked. Its click
                        // also bubbles to the row, so ticking a box selects that tag as well.
                        __builder2.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await onChangeLink(tag)));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(22, "\n                                ");
                        __builder2.OpenElement(23, "div");
                        if (tag.Tag != null)
                        {
                            __builder2.AddContent(24, tag.Tag.Full());
                        }
                        __builder2.CloseElement(); // div с контентом тэга
                        __builder2.CloseElement(); // li тэга
                        
                    }
                }
                __builder2.CloseElement(); // ul
                __builder2.CloseElement(); // div col
                __builder2.AddMarkupContent(25, "\n            ");
                __builder2.OpenElement(26, "div");
                __builder2.AddAttribute(27, "class", "card d-flex flex-fill");
                // выбранный тэг
                if (selected != null)
                {
                    __builder2.OpenElement(28, "div");
                    __builder2.AddAttribute(29, "class", "card-body flex-column");
                    __builder2.OpenElement(30, "div");
                    __builder2.AddAttribute(31, "class", "input-group mb-3 no-gutters");
                    __builder2.OpenElement(32, "textarea");
                    __builder2.AddAttribute(33, "rows", "4");
                    __builder2.AddAttribute(34, "class", "form-control");
                    __builder2.AddAttribute(35, "placeholder", "Краткая надпись");
                    __builder2.AddAttribute(36, "aria-label", "");
                    __builder2.AddAttribute(37, "value", BindConverter.FormatValue(selected.Tag.ShortContent));
                    // Edits change the selected tag in memory only; saveTag sends them to the
                    // server.
                    __builder2.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder<string>(this, __value => selected.Tag.ShortContent = __value, selected.Tag.ShortContent, null));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(39, "\n                        ");
                    __builder2.OpenElement(40, "div");
                    __builder2.AddAttribute(41, "class", "input-group no-gutters");
                    __builder2.OpenElement(42, "textarea");
                    __builder2.AddAttribute(43, "rows", "4");
                    __builder2.AddAttribute(44, "class", "form-control");
                    __builder2.AddAttribute(45, "placeholder", "Полная надпись");
                    __builder2.AddAttribute(46, "aria-label", "");
                    __builder2.AddAttribute(47, "value", BindConverter.FormatValue(selected.Tag.Content));
                    __builder2.AddAttribute(48, "onchange", EventCallback.Factory.CreateBinder<string>(this, __value => selected.Tag.Content = __value, selected.Tag.Content, null));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    
                    __builder2.CloseElement();
                }
                __builder2.OpenElement(49, "div");
                __builder2.AddAttribute(50, "class", "card-body");
                __builder2.OpenElement(51, "button");
                __builder2.AddAttribute(52, "type", "button");
                __builder2.AddAttribute(53, "class", "btn btn-success mr-2");
                __builder2.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await createTag()));
                __builder2.AddMarkupContent(55, "Создать");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(56, "\n                    ");
                __builder2.OpenElement(57, "button");
                __builder2.AddAttribute(58, "type", "button");
                __builder2.AddAttribute(59, "class", "btn btn-danger mr-2");
                // Delete and Save stay disabled until a tag is selected.
                __builder2.AddAttribute(60, "disabled", selected == null);
                __builder2.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await deleteTag()));
                __builder2.AddMarkupContent(62, "Удалить");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(63, "\n                    ");
                __builder2.OpenElement(64, "button");
                __builder2.AddAttribute(65, "type", "button");
                __builder2.AddAttribute(66, "class", "btn btn-primary");
                __builder2.AddAttribute(67, "disabled", selected == null);
                __builder2.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await saveTag()));
                __builder2.AddMarkupContent(69, "Сохранить");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(70, "\n                ");
                __builder2.OpenElement(71, "div");
                __builder2.AddAttribute(72, "class", "card-body");
                // The description belongs to the link, so it is shown only for a linked tag.
                if (selected?.Link != null)
                {
                    __builder2.OpenElement(73, "div");
                    __builder2.AddAttribute(74, "class", "input-group no-gutters");
                    __builder2.OpenElement(75, "textarea");
                    __builder2.AddAttribute(76, "rows", "2");
                    __builder2.AddAttribute(77, "class", "form-control");
                    __builder2.AddAttribute(78, "placeholder", "Описание");
                    __builder2.AddAttribute(79, "aria-label", "");
                    __builder2.AddAttribute(80, "value", BindConverter.FormatValue(desc));
                    // Assigning desc runs its setter, which saves the description to the server
                    // right away.
                    __builder2.AddAttribute(81, "onchange", EventCallback.Factory.CreateBinder<string>(this, __value => desc = __value, desc, null));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement(); // body 2 

                __builder2.CloseElement(); // card
                __builder2.CloseElement(); // row
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Used for every load, save, delete, link and unlink. Each call returns a result with Code
        /// (0 means success), Description and Value.
        /// </summary>
        [Inject]
        private IManagerRepository repository { get; set; }

        // элемент списка тегов
        public class TagLinkItem
        {
            /// <summary>
            /// Tag shown in this row.
            /// </summary>
            public Tag Tag;
            /// <summary>
            /// Link between Tag and the edited object, or null when the tag is not linked.
            /// </summary>
            public TagObject Link;
            public ILinkedObject Linked;
            public IManagerRepository repository;
            /// <summary>
            /// Whether the row's box is ticked. It matches Link != null except while a link or
            /// unlink request is running.
            /// </summary>
            public bool Checked;
        }
    }
}
