namespace CookingHub.Core;
