global using Ralsafen.Payment.Data.Entities;
global using Ralsafen.Payment.Data.Models;
global using Microsoft.EntityFrameworkCore;

global using Serilog;
