/*
 * Fetches the browser window's width and height by invoking the JavaScript function
 * JsFunctions.getDimensions through IJSRuntime and deserializing its result into a
 * BrowserDimension.
 */
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace manager
{
    public class BrowserService
    {
        private readonly IJSRuntime js;
        public BrowserService(IJSRuntime js)
        {
            this.js = js;
        }
        public async Task<BrowserDimension> GetDimensions()
        {
            return await js.InvokeAsync<BrowserDimension>("JsFunctions.getDimensions");
        }
    }
    public class BrowserDimension
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
