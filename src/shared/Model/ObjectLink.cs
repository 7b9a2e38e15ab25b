namespace shared
{
    /// <summary>
    /// A reference to an object of the service: its kind and id. For a Manual link, LinkId holds
    /// the address itself.
    /// </summary>
    public class ObjectLink
    {
        string logView;

        public ObjectLinkTypes Type { get; set; }
        public string LinkId { get; set; }
        /// <summary>Text that names the object; "Type #id" unless set.</summary>
        public string LogView
        {
            get => logView ?? $"{Type} #{LinkId}";
            set => logView = value;
        }

        public ObjectLink() { }
        public ObjectLink(ObjectLinkTypes type, string linkId)
        {
            Type = type;
            LinkId = linkId;
        }

        /// <summary>
        /// Address of the object's page: its own page where there is one, the address itself for a
        /// Manual link, else the generic /link/{type number}/{id} page.
        /// </summary>
        public string GetUrl()
        {
            switch (Type)
            {
                case ObjectLinkTypes.Account:
                    return "/payaccount/" + LinkId;
                case ObjectLinkTypes.Client:
                    return "/client/" + LinkId;
                case ObjectLinkTypes.Course:
                    return "/course/" + LinkId;
                case ObjectLinkTypes.Transfer:
                    return "/transfer/" + LinkId;
                case ObjectLinkTypes.Exchange:
                    return "/exchange/" + LinkId;
                case ObjectLinkTypes.Task:
                    return "/task/" + LinkId;
                case ObjectLinkTypes.BalanceAdjustment:
                    return "/balanceadjustment/" + LinkId;
                case ObjectLinkTypes.Comment:
                    return "/reviews/" + LinkId;
                case ObjectLinkTypes.Manual:
                    return LinkId;
                default:
                    return "/link/" + ((int)Type).ToString() + "/" + LinkId;
            }
        }
    }
}
